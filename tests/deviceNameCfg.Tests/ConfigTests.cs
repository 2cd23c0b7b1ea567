/*
 * Checks that FileHelp.WriteConfig and FileHelp.GetConfig round-trip the login user and zone
 * options through Globel._ConfigFilePath, that a missing file gives the admin defaults, and which
 * malformed lines GetConfig passes over.
 */
using System.IO;
using deviceNameCfg.Common;
using deviceNameCfg.Model;
using Xunit;

namespace deviceNameCfg.Tests
{
    /// <summary>
    /// config.txt: the login user (Login, UserPz) and the zone options (OtherPz), read at start.
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void SavedUserAndZoneOptionsAreReadBack()
        {
            // The name is non-ASCII and the password has a space, and both must read back
            // unchanged; the three flags are not all equal, so a swapped field would fail.
            Config saved = new Config { Name = "安装员", Password = "pw 42", RemPass = 1, IsCfgZone = true, IsFreshZone = true, IsOutPutZone = false };
            Assert.True(FileHelp.WriteConfig(saved));

            Config read = FileHelp.GetConfig();
            Assert.Equal("安装员", read.Name);
            Assert.Equal("pw 42", read.Password);
            Assert.Equal(1, read.RemPass);
            Assert.True(read.IsCfgZone);
            Assert.True(read.IsFreshZone);
            Assert.False(read.IsOutPutZone);
        }

        [Fact]
        public void NoFileGivesAdminDefaults()
        {
            // File.Delete does not throw when the file is absent, so this test runs whether or not
            // an earlier test wrote the file.
            File.Delete(Globel._ConfigFilePath);

            Config read = FileHelp.GetConfig();
            Assert.Equal("admin", read.Name);
            Assert.Equal("admin", read.Password);
            Assert.False(read.IsCfgZone);
            Assert.False(read.IsFreshZone);
            Assert.True(read.IsOutPutZone);
        }

        [Fact]
        public void LinesThatDoNotParseLeaveTheDefault()
        {
            // Expected outcomes: the '#' line, the empty Password, the non-boolean "maybe", the
            // lowercase key and "RemPass=1=2" each leave their default. "IsFreshZone==True" still
            // reads as true, and of two Name lines the later one wins.
            File.WriteAllLines(Globel._ConfigFilePath, new[]
            {
                "# Name=comment", "Password=", "IsCfgZone=maybe", "name=lower", "RemPass=1=2",
                "IsFreshZone==True", "Name=first", "Name=last"
            });

            Config read = FileHelp.GetConfig();
            Assert.Equal("last", read.Name);
            Assert.Equal("admin", read.Password);
            Assert.False(read.IsCfgZone);
            Assert.Equal(0, read.RemPass);
            Assert.True(read.IsFreshZone);
        }
    }
}
