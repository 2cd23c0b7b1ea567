/*
 * Holds the application-wide static state and helpers that the other classes share. The state
 * covers the selected network card and its UDP port, and the buffer _Arrbuf, which HanldData
 * drains one RevData at a time. It also holds _CfgDevice, the device whose replies are accepted,
 * the Exit flag that ends HanldData's loop, and the settings for the PRG record file. The helpers
 * compute the packet checksum, check IP and gateway text, and count GB2312 bytes. They also
 * convert times to millisecond timestamps and back, copy properties by reflection and export a WPF
 * DataGrid to a DataTable. AutoNetwork switches the listening card and sets _Network, which
 * GetAddressIP then reads.
 */
using deviceNameCfg.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;

namespace deviceNameCfg.Common
{
    public class Globel
    { 
        /// <summary>
        /// 打印记录最大数量
        /// </summary>
        public static int _PRGLogNum = 5000;

        /// <summary>
        /// 打印记录地址
        /// </summary>
        public static string _PRGLogFilePath =".\\log\\PRG.txt";

        /// <summary>
        /// 打印记录
        /// </summary>
        public static List<DeviceInfo> _PRGLogList = new List<DeviceInfo>();
         /// <summary>
        /// 窗体引用
        /// </summary>
        public static MainWindow Window;

        public static WdProcess WdPro;
        /// <summary>
        /// 绑定网卡
        /// </summary>
       public static Network _Network=null;
       public static List<Network> _Networks = new List<Network>();
       

        public static int _MPort = 20001;
        /// <summary>
        /// AutoNetwork opens the listener on this port.
        /// </summary>
        public static int _SPort = 20002;
   
        /// <summary>
        /// 配置设备
        /// </summary>
        public static DeviceInfo _CfgDevice = null;
        /// <summary>
        /// ARRbuf缓存
        /// </summary>
        public static ArrayList _Arrbuf = new ArrayList(10000);

        /// <summary>
        /// 名称最大长度
        /// </summary>
        public static int NameMaxLen = 100;

        /// <summary>
        /// 配置文件属性
        /// </summary>
        public static Config configAttr = new Config();

        /// <summary>
        /// 配置文件地址
        /// </summary>
        public static string _ConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\config.txt";

        /// <summary>
        /// 是否退出
        /// </summary>
        public static bool Exit = false;

        /// <summary>
        /// 当前执行命令
        /// </summary>
        public static ProcessCom ProcessCom = new ProcessCom();

        /// <summary>
        /// 配置设备列表
        /// </summary>
        public static ObservableCollection<DeviceInfo> DeviceCfgList = new ObservableCollection<DeviceInfo>();

        /// <summary>
        /// 计算校验
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static byte calculateChecksum(byte[] buffer)
        {
            // Sums the first buffer[0] − 1 bytes, so byte 0 must already hold the packet length,
            // and the checksum slot itself is left out. A 19-byte packet sums bytes 0–17; a total
            // of 529 gives 529 % 256 = 17.
            int sum = 0;
            int bufferLen = buffer[0];
            for (int i = 0; i < bufferLen - 1; i++)
            {
                sum = sum + buffer[i];
            }
            return (byte)(sum % 256);
        }

        /// <summary>
        /// 检查绑定网关
        /// </summary>
        /// <param name="gateway"></param>
        /// <returns></returns>
        public static bool CheckGateway(string[] gateway)
        {
            // Only checks that there are four parts and that each parses as an int. No 0–255 range
            // is applied, unlike CheckIp, so "999" or "-1" pass. A null array throws
            // NullReferenceException.
            if (gateway.Length != 4)
                return false;
            for (int i = 0; i < 4; i++)
            {
                if (!IsInt(gateway[i]))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// 检测当前设置参数是否符合要求
        /// </summary>
        /// <param name="ipsp"></param>
        /// <returns></returns>
        public static bool CheckIp(string[] ipsp)
        {
            if (ipsp == null || ipsp.Length != 4) return false;
            int tmp = -1;
            for (int i = 0; i < ipsp.Length; i++)
            {
                if (i == 0 || i == 3)
                {
                    if (!int.TryParse(ipsp[i], out tmp) || (tmp <= 0 || tmp >= 255))
                        return false;
                }
                else
                {
                    if (!int.TryParse(ipsp[i], out tmp) || (tmp < 0 || tmp > 255))
                        return false;
                }
            }
            return true;
        }

        public static bool IsInt(string value)
        {
            int tmp = 0;
            return int.TryParse(value, out tmp);
        }

        public static int GetByteNum(string str)
        {
      
            // Counts what a name costs in a packet: trimmed, then GB2312 bytes, so "ab中" gives 4.
            // A null str throws.
            return System.Text.Encoding.GetEncoding("gb2312").GetByteCount(str.Trim());
        }

        /// <summary>
        /// 时间转时间戳
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static long DateTimeToTimeStamp(DateTime time)
        {
            // Milliseconds since 1970-01-01 converted to local time; the cast drops any fraction
            // of a millisecond. TimeStampToDateTime uses the same start, so a value converted
            // there and back returns the same time to the millisecond.
            DateTime dateStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (long)(time - dateStart).TotalMilliseconds;
        }

        /// <summary>
        /// 时间戳转时间
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public static DateTime TimeStampToDateTime(long timeStamp)
        {
            // Inverse of DateTimeToTimeStamp, using the same start point.
            System.DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return dtStart.AddMilliseconds(timeStamp);
        }


        /// <summary>
        /// 复制非集合字段
        /// </summary>
        /// <typeparam name="TParent"></typeparam>
        /// <typeparam name="TChild"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static TChild AutoCopy<TParent, TChild>(TParent parent) where TChild : class, new()
        {
           
            if (parent == null)
                return null;
            TChild from = new TChild();
            // Copies every public property of TParent that can be read and written, collections
            // included. Each value is assigned as-is, so reference-type values end up shared
            // rather than cloned. The PropertyInfo comes from TParent, so TChild must be TParent
            // or derive from it, or SetValue throws. A null parent returns null.
            Type type = typeof(TParent);
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {

                if (property.CanRead && property.CanWrite)
                {
                    property.SetValue(from, property.GetValue(parent, null), null);
                }

            }
            return from;
        }

        /// <summary>
        /// 复制非集合字段
        /// </summary>
        /// <typeparam name="TParent"></typeparam>
        /// <typeparam name="TChild"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<TChild> AutoCopyList<TParent, TChild>(List<TParent> list) where TChild : TParent, new()
        {

            // Copies each item the same way as AutoCopy. A null list gives an empty list, never
            // null, and the properties are looked up again for every item.
            List<TChild> chiList = new List<TChild>();
            if(list!=null)
            foreach (TParent parent in list)
            {
                TChild from = new TChild();
                Type type = typeof(TParent);
                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo property in properties)
                {

                    if (property.CanRead && property.CanWrite)
                    {
                        property.SetValue(from, property.GetValue(parent, null), null);
                    }

                }
                chiList.Add(from);
            }
            return chiList;
        }

        /// <summary>
        /// 将DateGrid转换为DataTable
        /// </summary>
        /// <param name="dg"></param>
        /// <returns></returns>
        public static DataTable DataGridToTable(DataGrid dg)
        {
            //定义变量
            DataTable dt = new DataTable();
            //添加表格的表头
            for (int i = 0; i < dg.Columns.Count; i++)
            {
                // Columns with a null header get no table column and are skipped again for every
                // row below.
                if (dg.Columns[i].Header != null)
                {
                    // Header text becomes the column name, so two columns with the same header
                    // make Columns.Add throw DuplicateNameException.
                    dt.Columns.Add(dg.Columns[i].Header.ToString());
                }
            }
            //将数据添加到表中
            for (int i = 0; i < dg.Items.Count; i++)
            {
                DataRow dr = dt.NewRow();
                for (int j = 0; j < dg.Columns.Count; j++)
                {
                    if (dg.Columns[j].Header != null)
                    {
                        // Each column must be a text column, or the casts fail and this throws.
                        // A row scrolled out of view has no cell while rows are virtualized: the
                        // column's binding is then read from the item itself.
                        TextBlock cell = dg.Columns[j].GetCellContent(dg.Items[i]) as TextBlock;
                        if (cell == null)
                        {
                            cell = new TextBlock { DataContext = dg.Items[i] };
                            cell.SetBinding(TextBlock.TextProperty, ((DataGridBoundColumn)dg.Columns[j]).Binding);
                        }
                        // Each value is stored as the displayed text, not as the bound value's own
                        // type.
                        dr[dg.Columns[j].Header.ToString()] = cell.Text.ToString();
                    }
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }


        /// <summary>
        /// Returns true when str contains any character of the class below. When isLimitLen is set,
        /// it is also true when str has more than length characters; these are chars, not GB2312
        /// bytes. A new Regex is built on each call.
        /// </summary>
        public static bool isContainSpecialCharOrLen(string str, int length,bool isLimitLen)
        {
            Regex reg1 = new Regex("[\\[\\]\\^\\*×――(^)$~!@#$…&%￥—=<>《》•`\"‘’“”]");
            Match mth = reg1.Match(str);
            if (mth.Success|| (isLimitLen && str.Length > length))
            {
                return true;
            }
            else
                return false;
        }

 

        public static string GetAddressIP()
        {
            // Throws NullReferenceException until _Network has been set, for example by
            // AutoNetwork.
            return _Network.IP;
        }

        /// <summary>
        /// 监听连接网卡
        /// </summary>
        /// <param name="net"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static UdpClient AutoNetwork(Network net,out string errMsg)
        {
            // The order matters. The new card is recorded and marked as bound before the old
            // listener is closed. The receive buffer is emptied and SendUdp.Clear runs, so nothing
            // queued from the previous card is decoded. Only after a 100 ms wait is the listener
            // opened again on _SPort.
            _Network=net;
            net.IsBinding = true;
            CallBackUdp.CloseUdp();
            _Arrbuf.Clear();
            SendUdp.Clear();
            Thread.Sleep(100);
            // An out parameter must be assigned on every path; GetUdp then sets it again.
            errMsg = null;
            return CallBackUdp.GetUdp(_SPort, out errMsg) ;
        }

      
    }
}
