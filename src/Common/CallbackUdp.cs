/*
 * Runs one shared UDP socket that receives datagrams asynchronously, answers them and queues some
 * payloads for the rest of the program. GetUdp binds the socket and starts the first
 * BeginReceiveFrom. Each ReceiveCallBack hands the bytes to rec and then re-arms the next receive,
 * so reception goes on until CloseUdp clears udp. rec drops the host's own traffic, hex-encodes
 * selected frames into Globel._Arrbuf and calls Respond, which sends back the header with the
 * command byte raised by 0x80. All state is static, so every caller shares one socket and one
 * receive buffer.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using deviceNameCfg.Model;

namespace deviceNameCfg.Common
{
    public class CallBackUdp
    {
        /// <summary>
        /// Null means closed. ReceiveCallBack stops re-arming once CloseUdp sets this back to null.
        /// </summary>
        public static UdpClient udp = null;
        static IPEndPoint local = null;
        /// <summary>
        /// A single 1024-byte buffer reused by every receive, so a handler that keeps the bytes
        /// must copy them, as rec does.
        /// </summary>
        private static byte[] buffer;
        static DataReceiveHandle ReceiveHandler;
        static int buffersize = 1024;
        /// <summary>
        /// Returns the existing socket if one is open and ignores port, so a new port only takes
        /// effect after CloseUdp. On failure it logs, fills errMsg and returns null.
        /// </summary>
        public static UdpClient GetUdp(int port, out string errMsg)
        {
            errMsg = null;
            ReceiveHandler = rec;
            if (udp == null)
            {
                try
                {
                    // IPAddress.Parse needs a literal address, and binding needs it to be one of
                    // this host's addresses.
                    local = new IPEndPoint(IPAddress.Parse(Globel._Network.IP), port);
                    udp = new UdpClient(local);
                    buffer = new byte[buffersize];

                    uint IOC_IN = 0x80000000;
                    uint IOC_VENDOR = 0x18000000;
                    // Winsock's SIO_UDP_CONNRESET control. Passing false stops an ICMP
                    // port-unreachable reply to an earlier send from showing up as a reset error
                    // on a later receive.
                    uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        udp.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
                    Receive();
                    LogHelper.RevLog("udp连接成功");
                    return udp;
                }
                catch (Exception e)
                {
                    string str = "udp连接失败：" + e.Message;
                    LogHelper.RevLog(str);
                    errMsg = str;
                    return null;
                }
            }
            else
                return udp;
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public static void CloseUdp()
        {
            if (udp != null)
            {
                LogHelper.RevLog("udp连接关闭");
                udp.Close();
                udp = null;
            }
        }

        private static void Receive()
        {
            try
            {
                EndPoint Remote = new IPEndPoint(IPAddress.Any, local.Port);

                udp.Client.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref Remote, new AsyncCallback(ReceiveCallBack), udp);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        private static void ReceiveCallBack(IAsyncResult ar)
        {
            if (udp != null)
            {
                UdpClient MyListener = (UdpClient)ar.AsyncState;
                EndPoint Remote = new IPEndPoint(IPAddress.Any, local.Port);
                try
                {
                    int buflen = MyListener.Client.EndReceiveFrom(ar, ref Remote);
                    if (buflen > 0 && ReceiveHandler != null)
                    {
                        ReceiveHandler(buffer, buflen, MyListener, Remote);
                    }
                    udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 100);
                    // Re-arming only after the handler returns keeps one receive pending at a
                    // time, so callbacks never overlap on the shared buffer.
                    udp.Client.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref Remote, new AsyncCallback(ReceiveCallBack), udp);
                }
                catch
                {
                    // Any failure, whether from the socket or from the handler, still re-arms the
                    // receive while udp is non-null. After CloseUdp the end call fails, udp is
                    // null and the loop ends.
                    try
                    {
                        if (udp != null)
                        {
                            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
                            udp.Client.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref Remote, new AsyncCallback(ReceiveCallBack), udp);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
        }
        //数据处理
        private static void rec(byte[] buf, int size, UdpClient client, EndPoint remote)
        {
            // A datagram from one of this host's own addresses and from port Globel._SPort is
            // dropped without a reply or queueing.
            IPEndPoint ep = (IPEndPoint)remote;
            string Ip = ep.Address.ToString();
            IPAddress[] addressList = Dns.GetHostAddresses(Dns.GetHostName());
            if (addressList.Where(s => s.ToString() == Ip).FirstOrDefault() != null && ep.Port == Globel._SPort)
            {
                return;
            }
            #region Data
            // Only the datagram's own bytes are read: one shorter than 7 bytes or than its length
            // byte is dropped. Command 0x46 is queued and acknowledged, 0xC6 is queued only, and
            // anything else is acknowledged only.
            if (size < 7 || size < buf[0])
                return;
            buf = buf.Take(size).ToArray();
            // Needs at least 19 bytes. A shorter 0x46 frame falls through to the final else and is
            // only acknowledged.
            if (buf[6] == 0x46 && buf.Length >= 19)
            {
                string data = getDataStr(buf);
                Globel._Arrbuf.Add(new RevData() { Data = data, Ip = Ip });
                LogHelper.RevLog(DateTime.Now.ToString("HH:mm:ss:FFF") + "接收2:" + data + ",IP："+ Ip+",端口："+ ep.Port);
                Respond(buf, client, remote);
            }
            #endregion
            #region 广播定位教学点文件抬头为C6
            else if (buf[6] == 0xC6 && buf.Length >= 8)
            {
                string data = getDataStr(buf);
                Globel._Arrbuf.Add(new RevData() { Data = data,Ip= Ip});
                LogHelper.RevLog(DateTime.Now.ToString("HH:mm:ss:FFF") + "接收1:" + data+",IP："+ Ip + ",端口：" + ep.Port);
            }
            #endregion
            #region 访问wifi 指令
            else if (buf[6] == 0x01)
            {
                Respond(buf, client, remote);
            }
            #endregion
            else
            {
                Respond(buf, client, remote);
            }
        }
        /// <summary>
        /// Hex-encodes bytes from index 0 up to and including the index given by byte 0. With
        /// buf[0] = 0x08 and ten bytes, indices 0 to 8 give 18 hex characters. If byte 0 is 0, or
        /// there is no byte at that index, every byte is encoded. Null gives an empty string.
        /// </summary>
        public static string getDataStr(byte[] buf)//转换为字符串
        {
            int newLen = -1;
            string data = "";
            StringBuilder sb = new StringBuilder();
            if (buf != null)
            {
                for (int i = 0; i < buf.Length; i++)
                {
                    sb.Append(buf[i].ToString("X2"));
                    if (i == 0)
                        newLen = buf[i];
                    else if (i == newLen)
                    {
                        break;
                    }
                }
                data = sb.ToString();
            }
            return data;
        }
        /// <summary>
        /// Builds an 8-byte acknowledgement: length byte 8, bytes 1 to 5 copied from the request,
        /// the command byte plus 0x80, then a checksum that Globel.calculateChecksum computes while
        /// the last byte is still 0. A 0x46 request is answered with 0xC6, and the byte cast wraps,
        /// so 0x81 gives 0x01. It needs at least seven request bytes, which rec guarantees.
        /// </summary>
        public static void Respond(byte[] buf, UdpClient SendClient, EndPoint remote)
        {
            byte[] respHeader = new byte[8];
            respHeader[0] = 0x08;
            respHeader[1] = buf[1];
            respHeader[2] = buf[2];
            respHeader[3] = buf[3];
            respHeader[4] = buf[4];
            respHeader[5] = buf[5];
            respHeader[6] = (byte)(buf[6] + 0x80);
            respHeader[7] = Globel.calculateChecksum(respHeader);
            SendClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 100);
            SendClient.Send(respHeader, respHeader.Length, (IPEndPoint)remote);
        }
    }
}
