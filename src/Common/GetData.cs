/*
 * Builds the byte packets sent to a device and turns a sent packet back into a short description.
 * Every packet has the same layout. Byte 0 holds the total length and bytes 1–6 hold fixed header
 * values. Byte 7 holds the command: 0x04 in GetFK, 0x00 in the read request and 0x03 when setting
 * a name. Bytes 8–13 hold the MAC, parsed from 12 hex characters, and bytes 14–16 come from the
 * first six hex characters of pass. The last byte is Globel.calculateChecksum, so it must be
 * computed after every other byte is set. GetCmdStr, and the reply decoding in HanldData, read the
 * same offsets.
 */
using deviceNameCfg.Model;
using System;
using System.Linq;
using System.Text;

namespace deviceNameCfg.Common
{
    class GetData
    {

        /// <summary>
        /// 获取密码
        /// </summary>
        /// <param name="mac">mac地址</param>
        /// <returns></returns>
        public static byte[] GetFK(string mac, string pass)
        {

            // 19 bytes: header 0–7, MAC 8–13, three pass bytes 14–16, a zero at 17 and the
            // checksum at 18. tmp[0] repeats the length because calculateChecksum reads the length
            // from there.
            byte[] tmp = new byte[13 + 3 + 3];
            tmp[0] = 19;
            tmp[1] = 0xff;
            tmp[2] = 0xff;
            tmp[3] = 0;
            tmp[4] = 0;
            tmp[5] = 0;
            tmp[6] = 0x46;
            tmp[7] = 4;
         
            // Each pair of hex characters becomes one byte, so mac must be 12 hex characters with
            // no separators: "A1B2C3D4E5F6" gives 0xA1 … 0xF6, while "A1:B2:…" makes int.Parse
            // throw FormatException on ":B".
            tmp[8] = Convert.ToByte((int.Parse(mac.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[9] = Convert.ToByte((int.Parse(mac.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[10] = Convert.ToByte((int.Parse(mac.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[11] = Convert.ToByte((int.Parse(mac.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[12] = Convert.ToByte((int.Parse(mac.Substring(8, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[13] = Convert.ToByte((int.Parse(mac.Substring(10, 2), System.Globalization.NumberStyles.HexNumber)));
            // Only the first six hex characters of pass are used; a shorter pass makes Substring
            // throw ArgumentOutOfRangeException.
            tmp[14] = Convert.ToByte((int.Parse(pass.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[15] = Convert.ToByte((int.Parse(pass.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[16] = Convert.ToByte((int.Parse(pass.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[17] = 0;
            // Set last: the sum covers bytes 0–17 (buffer[0] − 1 bytes), so a later change to any
            // of them would not match the checksum.
            tmp[18] = Globel.calculateChecksum(tmp);
            return tmp;

        }

        /// <summary>
        /// 获取防区总数
        /// </summary>
        /// <returns></returns>
        public static byte[] GetDevAndZoneNum(string mac, string pass,byte type,int devNo,int zoneNo)
        {
            // 26 bytes: the common head 0–16, the read type at 17, the device number at 18–19, the
            // zone number at 20–21, three zero bytes and the checksum at 25.
            byte[] tmp = new byte[6 + 7 + 1 + 12];
            tmp[0] = 26;
            tmp[1] = 0xff;
            tmp[2] = 0xff;
            tmp[3] = 0;
            tmp[4] = 0;
            tmp[5] = 0;
            tmp[6] = 0x46;
            tmp[7] = 0;

            tmp[8] = Convert.ToByte((int.Parse(mac.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[9] = Convert.ToByte((int.Parse(mac.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[10] = Convert.ToByte((int.Parse(mac.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[11] = Convert.ToByte((int.Parse(mac.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[12] = Convert.ToByte((int.Parse(mac.Substring(8, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[13] = Convert.ToByte((int.Parse(mac.Substring(10, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[14] = Convert.ToByte((int.Parse(pass.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[15] = Convert.ToByte((int.Parse(pass.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[16] = Convert.ToByte((int.Parse(pass.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[17] = type;//0:读取整个设备防区   1:读取某ID设备包括防区   2:读取某ID设备    3:读取某ID设备防区  

            // Numbers are written low byte first: devNo 261 (0x0105) gives tmp[18] = 0x05 and
            // tmp[19] = 0x01. Bits above 16 are dropped.
            tmp[18] = (byte)(devNo & 0xff);
            tmp[19] = (byte)((devNo>>8) & 0xff); 
            tmp[20] = (byte)(zoneNo & 0xff);
            tmp[21] = (byte)((zoneNo >> 8) & 0xff); 
            tmp[22] = 0; 
            tmp[23] = 0; 
            tmp[24] = 0; 
            tmp[25] = Globel.calculateChecksum(tmp);
            return tmp;
        }

        public static byte[] SetDevAndZoneName(string mac, string pass, string name,byte setType,byte nameType,int devNo,int zoneNo)
        {
   

            // The name travels as GB2312 bytes, so its byte count, not its character count, sets
            // the packet size; each Chinese character takes two bytes.
            byte[] names = System.Text.Encoding.GetEncoding("gb2312").GetBytes(name);
            // Layout: head 0–16, setType 17, nameType 18, device 19–20, zone 21–22, then the name
            // from 23, one zero byte after it and the checksum last. A 4-byte name gives a 29-byte
            // packet, with the name at 23–26, zero at 27 and the checksum at 28.
            byte[] tmp = new byte[25+names.Length];
            tmp[0] = (byte)(25 + names.Length);
            tmp[1] = 0xff;
            tmp[2] = 0xff;
            tmp[3] = 0;
            tmp[4] = 0;
            tmp[5] = 0;
            tmp[6] = 0x46;
            tmp[7] = 0x03;

            tmp[8] = Convert.ToByte((int.Parse(mac.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[9] = Convert.ToByte((int.Parse(mac.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[10] = Convert.ToByte((int.Parse(mac.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[11] = Convert.ToByte((int.Parse(mac.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[12] = Convert.ToByte((int.Parse(mac.Substring(8, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[13] = Convert.ToByte((int.Parse(mac.Substring(10, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[14] = Convert.ToByte((int.Parse(pass.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[15] = Convert.ToByte((int.Parse(pass.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[16] = Convert.ToByte((int.Parse(pass.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
            tmp[17]=setType;
            tmp[18] = nameType;
            tmp[19] = (byte)(devNo & 0xff);
            tmp[20] = (byte)((devNo >> 8) & 0xff);
            tmp[21] = (byte)(zoneNo & 0xff);
            tmp[22] = (byte)((zoneNo >> 8) & 0xff);
    
 
            System.Array.Copy(names, 0, tmp, 23, names.Length);
            // tmp.Length − 1 equals buffer[0] − 1, so the sum stops just before this slot.
            tmp[tmp.Length-1] = Globel.calculateChecksum(tmp);
            return tmp;
        }

        /// <summary>
        /// Describes a packet by its command byte 7 and, for reads, by the type in byte 17. An
        /// unknown command, or a read type outside 0–3, gives an empty string.
        /// </summary>
        public static string GetCmdStr(byte[] data)
        {
            if (data == null || data.Length < 8)
                return "";
            StringBuilder str=new StringBuilder();
            if (data[7] == 0x00)
            {
                if (data[17] == 0)
                    return "读整个设备防区信息命令，";
                // The device number is little-endian at bytes 18–19 of a read packet: 0x05 and
                // 0x01 give 1*256 + 5 = 261.
                int devNo=data[19] * 256 + data[18];
                if (data[17] == 1)
                {
                    str.Append(devNo).Append("号设备读防区信息命令，");
                    return str.ToString();
                }
                else if (data[17] == 2)
                {
                    str.Append(devNo).Append("号设备读名称命令，");
                    return str.ToString();
                }
                else if (data[17] == 3)
                {
                    int zoneNo = data[21] * 256 + data[20];
                    str.Append(devNo).Append("号设备，").Append(zoneNo).Append("号防区读名称命令，");
                    return str.ToString();
                }
            }
            else if (data[7] == 0x03)
            {
                // In a set-name packet the fields sit one byte later, because byte 17 holds
                // setType: device at 19–20, zone at 21–22. A nameType of 0 at byte 18 is described
                // as a device name and any other value as a zone name.
                int devNo = data[20] * 256 + data[19];
                if (data[18] == 0)
                {
                    str.Append(devNo).Append("号设备配置名称命令，");
                    return str.ToString();
                }
                int zoneNo = data[22] * 256 + data[21];
                str.Append(devNo).Append("号设备，").Append(zoneNo).Append("号防区配置名称命令，");
                return str.ToString();
            }
            else if (data[7] == 0x04)
                return "获取密码反馈命令，";
            return "";
        }
    }
}
