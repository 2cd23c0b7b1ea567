/*
 * Checks PrgLogHelp: after WritePrgLog, ReadAllPrgLog gives back each entry's MAC, name, number
 * text, type and time. Saving keeps only the newest Globel._PRGLogNum entries, and lines that do
 * not parse come back as null entries in their place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using deviceNameCfg.Common;
using deviceNameCfg.Model;
using Xunit;

namespace deviceNameCfg.Tests
{
    /// <summary>
    /// The config log: written names (MainWindow.AddDevicePrgLog) saved on close, read at start
    /// and queried in CfgLogs.
    /// </summary>
    public class PrgLogTests
    {
        static DeviceInfo Entry(string name, int devNo, int zoneNo, int devType)
        {
            // A fixed PrgTime lets the time read back be compared exactly.
            return new DeviceInfo { Mac = "A1B2C3D4E5F6", DevName = name, DevNo = devNo, ZoneNo = zoneNo, DevType = devType, PrgTime = new DateTime(2026, 12, 1) };
        }

        [Fact]
        public void SavedLogReadsBackDevicesAndZones()
        {
            PrgLogHelp.WritePrgLog(new List<DeviceInfo> { Entry("一号楼", 3, 0, 0), Entry("东门", 3, 12, 1) });

            List<DeviceInfo> read = PrgLogHelp.ReadAllPrgLog();
            Assert.Equal(2, read.Count);
            // No is "3" for a device, and for a zone it is "device.zone", as in "3.12"; DevTypeStr
            // is 设备 for type 0 and 防区 for type 1.
            Assert.Equal(("A1B2C3D4E5F6", "一号楼", "3", 0, "设备"), (read[0].Mac, read[0].DevName, read[0].No, read[0].DevType, read[0].DevTypeStr));
            Assert.Equal(("A1B2C3D4E5F6", "东门", "3.12", 1, "防区"), (read[1].Mac, read[1].DevName, read[1].No, read[1].DevType, read[1].DevTypeStr));
            Assert.Equal(new DateTime(2026, 12, 1), read[1].PrgTime);
        }

        [Fact]
        public void SavingKeepsOnlyTheNewestEntries()
        {
            int keep = Globel._PRGLogNum;
            // _PRGLogNum is static and other tests use it, so the finally block restores the old
            // value even when an assertion fails.
            Globel._PRGLogNum = 3;
            try
            {
                List<DeviceInfo> list = new List<DeviceInfo>();
                for (int i = 1; i <= 5; i++)
                    list.Add(Entry("设备" + i, i, 0, 0));
                PrgLogHelp.WritePrgLog(list);

                List<DeviceInfo> read = PrgLogHelp.ReadAllPrgLog();
                // Of five entries written in order, the last three are kept, so the oldest are
                // dropped first.
                Assert.Equal(new[] { 3, 4, 5 }, read.ConvertAll(d => d.DevNo));
            }
            finally
            {
                Globel._PRGLogNum = keep;
            }
        }

        [Fact]
        public void LinesThatDoNotParseReadAsNull()
        {
            // The time field uses Globel.DateTimeToTimeStamp's number, so only the other fields
            // can make a line fail.
            string stamp = Globel.DateTimeToTimeStamp(new DateTime(2026, 12, 1)).ToString();
            File.WriteAllLines(Globel._PRGLogFilePath, new[]
            {
                "A1B2C3D4E5F6,甲,乙,5,设备," + stamp,
                "A1B2C3D4E5F6,东门,312,防区," + stamp,
                "A1B2C3D4E5F6,大门,x,设备," + stamp,
                "A1B2C3D4E5F6,大门,2,设备," + stamp
            });

            List<DeviceInfo> read = PrgLogHelp.ReadAllPrgLog();
            // Each line gives one entry, failures included as null, so entries keep the indexes of
            // their lines.
            Assert.Equal(4, read.Count);
            // A comma in a name is no parse failure: the name keeps it.
            Assert.Equal(("甲,乙", 5), (read[0].DevName, read[0].DevNo));
            // A zone line whose number is 312, with no dot, reads as null.
            Assert.Null(read[1]);
            // The number "x" does not parse, so this line reads as null too.
            Assert.Null(read[2]);
            // A good line after bad ones still reads normally.
            Assert.Equal(2, read[3].DevNo);
        }
    }
}
