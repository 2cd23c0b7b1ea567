/*
 * Runs a thread that takes received packets from Globel._Arrbuf one at a time, oldest first. It
 * turns replies from the device being configured into updates of SendUdp.Device and into RcList
 * events. Each RevData holds its packet as a hex string, two characters per byte, so byte n starts
 * at character 2n. The command is at byte 6, the type at byte 7, the MAC at bytes 8–13 and a
 * status at byte 17. Whether a reply is used depends on SendUdp.CfgNo and on the MAC or IP of
 * Globel._CfgDevice; other replies are dropped. Each Up* helper decodes one kind of reply and adds
 * or replaces entries in SendUdp.Device.Zones.
 */
using deviceNameCfg.Model;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace deviceNameCfg.Common
{
    class HanldData
    {

        /// <summary>
        /// Invoked without a null check, so a subscriber must be attached before replies arrive.
        /// </summary>
        public event EventRcList RcList = null;

        

        public HanldData()
        {
            // A new Thread is a foreground thread by default, so this loop keeps the process alive
            // until Globel.Exit is set.
            Thread threadData = new Thread(HandleLoop);
            threadData.Start();
        }

        //处理数据线程
        private void HandleLoop()
        {

            while (!Globel.Exit)
            {

                lock (this)
                {
                    try
                    {
                        string strRev;
                        Model.RevData tmp = null;
                        // An empty buffer is polled every 100 ms.
                        if (Globel._Arrbuf.Count == 0) { Thread.Sleep(100); continue; }
                        // The entry is removed before decoding, so a packet that throws below is
                        // logged and lost, not retried.
                        tmp = (Model.RevData)Globel._Arrbuf[0];
                        Globel._Arrbuf.RemoveAt(0);
                        // A null entry or null Data leaves HandleLoop, which ends this thread.
                        if (tmp == null || tmp.Data == null) return;
                        strRev = tmp.Data;
                        //类型
                        string cmd = strRev.Substring(12, 2).ToUpper();
                        if (cmd == "46")
                        {
                            // Characters 16–27 are the six MAC bytes. Replies from any other MAC,
                            // or arriving while no device is being configured, are skipped.
                            string mac = strRev.Substring(16, 12).ToUpper();
                            if (Globel._CfgDevice == null || mac != Globel._CfgDevice.Mac)
                            {
                                continue;
                            }
                            SendUdp.Device.IP = tmp.Ip;
                            SendUdp.Device.Mac = mac.ToUpper();
                            string type = strRev.Substring(14, 2).ToLower();
                            //验证密码
                            if (type == "04")
                            {
                                // Password reply. Any status other than 00 ends the exchange:
                                // SendUdp is cleared and RcList gets true, true. Status 00 gives
                                // RcList false, true. An unknown status keeps its raw hex as
                                // ErrMsg and so counts as a failure.
                                UpDevErr(strRev, type);
                                SendUdp.SetCurrData(null,0,0,0);
                                if (SendUdp.Device.ErrMsg != "密码正确")
                                {
                                    SendUdp.SetValue(DateTime.Now, SendUdp.Device.ErrMsg, 0);
                                     SendUdp.Clear();
                                    RcList(SendUdp.Device, true,true);
                                }
                                else
                                {
                                    SendUdp.SetValue(DateTime.Now, null, -1);
                                    RcList(SendUdp.Device, false,true);
                                }
                            }
                            //获取数量
                            else if (SendUdp.CfgNo == 1 && type == "01")
                            {
                                // Count reply, used only while CfgNo is 1. Status 02 sends RcList
                                // with true, false; the earlier statuses 00 and 01 send false,
                                // false.
                                UpDevNum(strRev, type, mac);
                                if (SendUdp.Device.ErrMsg == "获取信息完成")
                                {
                                    SendUdp.SetValue(DateTime.Now, "获取信息完成", 0);
                                    SendUdp.SetCurrData(null, 0, 0, 0);
                                    RcList(SendUdp.Device, true,false);
                                }
                                else
                                {
                                    SendUdp.SetValue(DateTime.Now, null, -1);
                                    RcList(SendUdp.Device, false, false);
                                }
                            }
                            //获取名称
                            else if (SendUdp.CfgNo == 2 && type == "02")
                            {

                                // Name reply, used only while CfgNo is 2. Each completed name
                                // lowers the expected count: BackNum 3 gives backNum 2 and RcList
                                // with false. When BackNum is 1 the result is 0, and the second
                                // argument becomes true.
                                UpDevName(strRev, type);
                                if (SendUdp.Device.ErrMsg == "获取名称完成")
                                {
                                    int backNum=SendUdp.CurrSendData.BackNum-1;
                                    SendUdp.SetValue(DateTime.Now, "获取名称完成", backNum);
                                    RcList(SendUdp.Device, backNum <= 0, false);
                                    SendUdp.SetCurrData(null, 0, 0, 0);
                                }
                                else
                                {
                                    SendUdp.SetValue(DateTime.Now, null,SendUdp.CurrSendData.BackNum-1);
                                    RcList(SendUdp.Device, false, false);
                                }
                            }
                        }
                        //配置名称反馈
                        else if (cmd == "C6" && tmp.Ip==Globel._CfgDevice.IP)
                        {
                            bool isAnswer = SendUdp.ValidAnswer();
                            if (SendUdp.CfgNo == 3 && isAnswer && SendUdp.CurrSendData.Data[7] == 0x03)
                            {
                                SendUdp.Device.IP = tmp.Ip;
                                SendUdp.Device.Mac = Globel._CfgDevice.Mac;
                                // The zone entry is built from the packet that was sent, not from
                                // the reply.
                                UpDevNameErr(SendUdp.CurrSendData);

                                int backNum = SendUdp.CurrSendData.BackNum-1;
                                SendUdp.SetValue(DateTime.Now, SendUdp.Device.ErrMsg, backNum);
                                SendUdp.SetCurrData(null, 0, 0, 0);
                                RcList(SendUdp.Device, backNum <= 0, false);
                            }
                        }

                        Thread.Sleep(1);
                    }
                    catch (Exception ex)
                    {
                        // Any exception, such as a hex string too short for a Substring, is
                        // written to the console and the loop moves on to the next packet.
                        Console.WriteLine(ex.ToString());
                    }
                }

            }
        }

        private void UpDevErr(string recinfo, string cmdType)
        {
            // Status byte 17 becomes a message. Any value other than 00, 01 or 02 stays as its two
            // hex characters.
            string backStr = recinfo.Substring(34, 2);
            if (backStr == "00")
                backStr = "密码正确";
            else if (backStr == "01")
                backStr = "密码错误";
            else if (backStr == "02")
                backStr = "禁止配置";
            SendUdp.Device.CmdType = cmdType;
            SendUdp.Device.ErrMsg = backStr;
        }

        private void UpDevNameErr(SendData sendData)
        {
            // Data shorter than 24 bytes is ignored; the reads below go up to index 22.
            if(sendData==null||sendData.Data==null||sendData.Data.Length<24)
                return;
            string backStr = "";   
            // The message comes from the sent setType at byte 17; any other value leaves it empty.
            if (sendData.Data[17] == 0)
                backStr = "正在配置名称.";
            else if (sendData.Data[17] == 1)
                backStr = "正在配置名称...";
            else if (sendData.Data[17] == 2)
                backStr = "配置名称完成";
            SendUdp.Device.CmdType = "03";
            SendUdp.Device.ErrMsg = backStr;
            if (SendUdp.Device.Zones == null)
                SendUdp.Device.Zones=new List<Model.DeviceInfo>();
            DeviceInfo child = new DeviceInfo();
            // Device and zone numbers are little-endian, as SetDevAndZoneName writes them; DevType
            // takes the sent nameType.
            child.DevNo = sendData.Data[20] * 256 + sendData.Data[19];
            child.ZoneNo = sendData.Data[22] * 256 + sendData.Data[21];
            child.DevType = sendData.Data[18];
            // Added without a duplicate check, so each acknowledgement adds another entry.
            SendUdp.Device.Zones.Add(child);
        }

        //接收数量
        private void UpDevNum(string recinfo, string cmdType, string mac)
        {
            int devNum;
            string backStr = recinfo.Substring(34, 2);
            // Everything from byte 20 onward: a list of 4-byte entries followed by the checksum
            // byte.
            string recZone = recinfo.Substring(40);
            if (backStr == "00")
                backStr = "正在获取信息.";
            else if (backStr == "01")
                backStr = "正在获取信息...";
            else if (backStr == "02")
                backStr = "获取信息完成";
            // Total device count, low byte first, at bytes 18–19.
            int lowDev = int.Parse(recinfo.Substring(36, 2), System.Globalization.NumberStyles.HexNumber);
            int highDev = int.Parse(recinfo.Substring(38, 2), System.Globalization.NumberStyles.HexNumber);
            devNum = lowDev + highDev * 256;
            SendUdp.Device.CmdType = cmdType;
            SendUdp.Device.ChildNum = devNum;
            SendUdp.Device.ErrMsg = backStr;
            if (SendUdp.Device.Zones == null)
                SendUdp.Device.Zones = new List<Model.DeviceInfo>();
            // The − 2 drops the checksum's two hex characters. A 58-character reply leaves 18
            // characters here, and (18 − 2) / 8 = 2 entries. Integer division ignores a leftover
            // shorter than 8 characters.
            int size = (recZone.Length - 2) / 8;

            for (int i = 0; i < size; i++)
            {
                // Each entry holds a device number, then a zone count, both low byte first.
                // "05000300" gives device 5 with child zones 0, 1 and 2.
                int lowDevNo = int.Parse(recinfo.Substring(40 + i * 8, 2), System.Globalization.NumberStyles.HexNumber);
                int highDevNo = int.Parse(recinfo.Substring(40 + i * 8 + 2, 2), System.Globalization.NumberStyles.HexNumber);
                int lowZoneNum = int.Parse(recinfo.Substring(40 + i * 8 + 4, 2), System.Globalization.NumberStyles.HexNumber);
                int highZoneNum = int.Parse(recinfo.Substring(40 + i * 8 + 6, 2), System.Globalization.NumberStyles.HexNumber);
                int zoneNum = lowZoneNum + highZoneNum * 256;
                int devNo = lowDevNo + highDevNo * 256;
                DeviceInfo dev = new Model.DeviceInfo();
                dev.DevType = 0;
                dev.DevNo = devNo;
                dev.Zones = new List<Model.DeviceInfo>(zoneNum);
                dev.Mac = mac;
                for (int x = 0; x < zoneNum; x++)
                {
                    DeviceInfo child = new DeviceInfo();
                    child.DevType = 1;
                    child.ZoneNo = x;
                    child.DevNo = devNo;
                    dev.Zones.Add(child);
                }
        
                // Replaces the first entry with the same DevNo, whatever its DevType, so a
                // repeated count reply overwrites that device and its zones instead of adding a
                // second one.
                int indexChild = SendUdp.Device.Zones.FindIndex(s => s.DevNo == devNo);
                if (indexChild == -1)
                {
                    SendUdp.Device.Zones.Add(dev);
                }
                else
                {
                    SendUdp.Device.Zones[indexChild] = dev;
                }

            }
        }

        //接收名称
        private void UpDevName(string recinfo, string cmdType)
        {
            // Status at byte 17, type at 18, device at 19–20, zone at 21–22, name from byte 23.
            string backStr = recinfo.Substring(34, 2);
            string devTypeStr = recinfo.Substring(36, 2);
            // Parsed as decimal, not hex; the two readings agree for 00–09.
            int devType=int.Parse(devTypeStr);
            if (backStr == "00")
                backStr = "正在获取名称.";
            else if (backStr == "01")
                backStr = "正在获取名称...";
            else if (backStr == "02")
                backStr = "获取名称完成";
            int lowDev = int.Parse(recinfo.Substring(38, 2), System.Globalization.NumberStyles.HexNumber);
            int highDev = int.Parse(recinfo.Substring(40, 2), System.Globalization.NumberStyles.HexNumber);
            int devNo = lowDev + highDev * 256;
            int lowZone = int.Parse(recinfo.Substring(42, 2), System.Globalization.NumberStyles.HexNumber);
            int highZone = int.Parse(recinfo.Substring(44, 2), System.Globalization.NumberStyles.HexNumber);
            int zoneNo= lowZone + highZone * 256;
            byte[] buffname = new byte[128];
            // The name ends at the first 00 byte or before the final checksum byte, whichever
            // comes first. A 60-character reply has 30 bytes, so bytes 23–28 can hold the name.
            for (int i = 23; i < recinfo.Length / 2 - 1; i++)
            {
                if (recinfo.Substring(i * 2, 2) == "00")
                {
                    break;
                }
                buffname[i - 23] = Convert.ToByte((int.Parse(recinfo.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber)));
            }
            // TrimEnd strips the unused zero bytes left in the 128-byte buffer.
            string recname = System.Text.Encoding.GetEncoding("gb2312").GetString(buffname).TrimEnd('\0');
            //设备type 0为设备 1为防区
            SendUdp.Device.CmdType = cmdType;
            SendUdp.Device.ErrMsg = backStr;
            if (SendUdp.Device.Zones == null)
                SendUdp.Device.Zones = new List<Model.DeviceInfo>();
            DeviceInfo child = new DeviceInfo();
            child.DevType = devType;
            child.DevName = recname;
            child.ZoneNo = zoneNo;
            child.DevNo = devNo;
            // An entry with the same DevNo, ZoneNo and DevType is replaced, so a name read twice
            // is updated rather than duplicated.
            int indexChild = SendUdp.Device.Zones.FindIndex(s => s.DevNo == devNo && s.ZoneNo == zoneNo &&s.DevType==devType);
            if (indexChild == -1)
            {
                SendUdp.Device.Zones.Add(child);
            }
            else
            {
                SendUdp.Device.Zones[indexChild] = child;
            }
        }

   
    }
}
