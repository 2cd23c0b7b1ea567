/*
 * Checks the frames GetData builds: a length byte, then FF FF 00 00 00, the 0x46 marker and the
 * command byte, then the packed MAC and password at bytes 8-16, and last the low byte of the sum
 * of every earlier byte. It also checks the texts GetCmdStr gives for those frames, and the GB2312
 * byte count from Globel.GetByteNum.
 */
using System.Linq;
using System.Text;
using deviceNameCfg.Common;
using Xunit;

namespace deviceNameCfg.Tests
{
    /// <summary>
    /// The frames GetData builds for the panel, and the texts the progress dialog shows for them.
    /// </summary>
    public class FrameTests
    {
        const string Mac = "A1B2C3D4E5F6";

        static void AssertFrame(byte[] frame, byte command)
        {
            Assert.Equal(frame.Length, frame[0]);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0, 0, 0, 0x46, command }, frame.Skip(1).Take(7));
            // Two hex digits pack into one byte: "A1B2C3D4E5F6" gives six bytes at 8-13, and the
            // password "123456" gives 0x12 0x34 0x56 at 14-16.
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x12, 0x34, 0x56 }, frame.Skip(8).Take(9));
            // Summing as int and casting to byte keeps the low 8 bits, as PanelServer.Checksum
            // does.
            Assert.Equal((byte)frame.Take(frame.Length - 1).Sum(b => b), frame[frame.Length - 1]);
        }

        [Fact]
        public void KeyFrameCarriesMacAndPackedPassword()
        {
            byte[] frame = GetData.GetFK(Mac, "123456");
            // 19 bytes is the 17 header bytes, one body byte at 17 and the checksum.
            Assert.Equal(19, frame.Length);
            AssertFrame(frame, 0x04);
        }

        [Fact]
        public void ReadFrameNumbersAreLittleEndian()
        {
            byte[] frame = GetData.GetDevAndZoneNum(Mac, "123456", 3, 300, 513);
            Assert.Equal(26, frame.Length);
            AssertFrame(frame, 0x00);
            // Body from byte 17: type 3, then device 300 = 0x012C as 2C 01, then zone 513 = 0x0201
            // as 01 02, both low byte first.
            Assert.Equal(new byte[] { 3, 0x2C, 0x01, 0x01, 0x02 }, frame.Skip(17).Take(5));
        }

        [Fact]
        public void NameFrameCarriesTheGb2312Name()
        {
            byte[] name = Encoding.GetEncoding("gb2312").GetBytes("东门1");
            byte[] frame = GetData.SetDevAndZoneName(Mac, "123456", "东门1", 2, 1, 300, 5);
            // Each GB2312 Chinese character takes two bytes, so "东门1" encodes to 5 bytes on top of
            // the frame's fixed 25.
            Assert.Equal(25 + 5, frame.Length);
            AssertFrame(frame, 0x03);
            // setType 2, nameType 1, device 300 as 2C 01, zone 5 as 05 00.
            Assert.Equal(new byte[] { 2, 1, 0x2C, 0x01, 5, 0 }, frame.Skip(17).Take(6));
            Assert.Equal(name, frame.Skip(23).Take(name.Length));
        }

        [Fact]
        public void CommandTextsNameWhatWasSent()
        {
            Assert.Equal("获取密码反馈命令，", GetData.GetCmdStr(GetData.GetFK(Mac, "123456")));
            // Type 0 reads the whole panel, so the text has no device number in it.
            Assert.Equal("读整个设备防区信息命令，", GetData.GetCmdStr(GetData.GetDevAndZoneNum(Mac, "123456", 0, 0, 0)));
            Assert.Equal("300号设备读防区信息命令，", GetData.GetCmdStr(GetData.GetDevAndZoneNum(Mac, "123456", 1, 300, 0)));
            Assert.Equal("300号设备读名称命令，", GetData.GetCmdStr(GetData.GetDevAndZoneNum(Mac, "123456", 2, 300, 0)));
            // Device and zone numbers appear in decimal in the text, not as their frame bytes.
            Assert.Equal("300号设备，513号防区读名称命令，", GetData.GetCmdStr(GetData.GetDevAndZoneNum(Mac, "123456", 3, 300, 513)));
            Assert.Equal("7号设备配置名称命令，", GetData.GetCmdStr(GetData.SetDevAndZoneName(Mac, "123456", "大门", 2, 0, 7, 9)));
            Assert.Equal("7号设备，9号防区配置名称命令，", GetData.GetCmdStr(GetData.SetDevAndZoneName(Mac, "123456", "大门", 2, 1, 7, 9)));
            // A null frame gives an empty text rather than throwing.
            Assert.Equal("", GetData.GetCmdStr(null));
        }

        /// <summary>
        /// The spaces are trimmed, leaving "东门A": two Chinese characters at two GB2312 bytes each
        /// plus one ASCII byte make 5.
        /// </summary>
        [Fact]
        public void NameLengthCountsGb2312BytesOfTheTrimmedName()
        {
            // The rename rule and the grid edit check names against Globel.NameMaxLen with this.
            Assert.Equal(5, Globel.GetByteNum("  东门A "));
        }
    }
}
