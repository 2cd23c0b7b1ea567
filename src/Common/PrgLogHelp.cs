/*
 * Keeps the configuration record file at Globel._PRGLogFilePath in UTF-8, one device per line.
 * Each line holds Mac, DevName, No, DevTypeStr and PrgTime in milliseconds, separated by commas.
 * DeviceToStr and StrToDevice convert in both directions. WritePrgLog either appends one record or
 * rewrites the file from a list. ReadPrgLog loads the records and cuts the file down to the newest
 * Globel._PRGLogNum lines; ReadAllPrgLog loads every line without cutting.
 */
using deviceNameCfg.Model;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace deviceNameCfg.Common
{
    public class PrgLogHelp
    {
        public static void WritePrgLog(DeviceInfo device)
        {
            if (device == null)
                return;
            FileHelp.WriteLog(Globel._PRGLogFilePath, DeviceToStr(device), "UTF-8");
        }


        public static List<DeviceInfo> ReadPrgLog()
        {

            List<DeviceInfo> list = new List<DeviceInfo>();
            List<string> lines = FileHelp.FileRead(Globel._PRGLogFilePath, "UTF-8");
            if (lines != null && lines.Count > 0)
            {
                int num=lines.Count-Globel._PRGLogNum;
                if(num>0)
                {
                    lines=lines.GetRange(num, Globel._PRGLogNum);
                    FileHelp.FileWrite(Globel._PRGLogFilePath, "UTF-8",lines);
                }
                foreach (string line in lines)
                {
                    if (line == null)
                        continue;
                    // A line that StrToDevice cannot parse adds null to the list.
                    list.Add(StrToDevice(line));
                }
            }



            return list;

        }

        public static List<DeviceInfo> ReadAllPrgLog()
        {

            List<DeviceInfo> list = new List<DeviceInfo>();
            List<string> lines = FileHelp.FileRead(Globel._PRGLogFilePath, "UTF-8");
            if (lines != null && lines.Count > 0)
            {
               
                foreach (string line in lines)
                {
                    if (line == null)
                        continue;
                    list.Add(StrToDevice(line));
                }
            }



            return list;

        }

        public static void WritePrgLog(List<DeviceInfo> list)
        {
            if (list == null)
                return;
            int num = list.Count - Globel._PRGLogNum;
            if (num > 0)
            {
                // Keeps the last entries in list order, and the whole file is replaced with them.
                list = list.GetRange(num, Globel._PRGLogNum);
            }
            List<string> lines = new List<string>();
            foreach (DeviceInfo device in list)
            {
                string line = DeviceToStr(device);
                lines.Add(line);
            }
            FileHelp.FileWrite(Globel._PRGLogFilePath, "UTF-8", lines);
        }
    
        
        public static string DeviceToStr(DeviceInfo device)
        {
            StringBuilder tmp=new StringBuilder();
            tmp.Append(device.Mac).Append(",");
            tmp.Append(device.DevName).Append(",");
            tmp.Append(device.No).Append(",");
            tmp.Append(device.DevTypeStr).Append(",");
            tmp.Append(Globel.DateTimeToTimeStamp(device.PrgTime));
            return tmp.ToString();
        }
        public static DeviceInfo StrToDevice(string str)
        {
            try
            {
                // A comma inside a name gives more than five fields: the name is every field
                // between the MAC and the last three.
                string[] list = str.Split(',');
                if (list.Length < 5)
                    return null;
                if (list.Length > 5)
                    list = new[] { list[0], string.Join(",", list, 1, list.Length - 4), list[list.Length - 3], list[list.Length - 2], list[list.Length - 1] };
                DeviceInfo d = new DeviceInfo();
                d.Mac = list[0];
                d.DevName = list[1];
                // The type text "设备" marks a device, whose No is a plain number. Any other type
                // expects No as "device.zone", so "3.12" gives DevNo 3 and ZoneNo 12. A No without
                // a dot makes Substring throw.
                if (list[3] == "设备")
                {
                    d.DevNo = int.Parse(list[2]);
                    d.DevType = 0;
                }
                else
                {
                    int index = list[2].IndexOf(".");
                    string devno = list[2].Substring(0, index);
                    string zoneno = list[2].Substring(index+1);
                    d.ZoneNo = int.Parse(zoneno);
                    d.DevNo = int.Parse(devno) ;
                    d.DevType = 1;
                }
                d.PrgTime = Globel.TimeStampToDateTime(long.Parse(list[4]));
                return d;
            }
            catch (Exception ex)
            { LogHelper.RevLog("读取配置记录失败"+ex.Message); }
            // Reached after any parse error; the error has already been queued to LogHelper.
            return null;
        }
        
    }
   
}
