// Stand-in for the alarm panel, a device: it is not the device's firmware. It answers the
// program's UDP frames as GetData, CallBackUdp and HanldData read them, and keeps its devices,
// zones and names in memory only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Panel
{
    public class PanelServer
    {
        /// <summary>
        /// Globel._MPort's default.
        /// </summary>
        public const int Port = 20001;
        // Device entries in one list frame: 20 + 4 * 58 + 1 = 253 bytes, under 256.
        const int ListPerFrame = 58;

        readonly byte[] mac;
        readonly byte[] password;
        readonly int devices;
        readonly int zones;
        // Names by (type 0 device / 1 zone, devNo, zoneNo), empty until written.
        readonly Dictionary<string, string> names = new Dictionary<string, string>();
        UdpClient udp;

        public PanelServer(string mac, string password, int devices, int zones)
        {
            this.mac = Pack(mac, 6);
            this.password = Pack(password, 3);
            this.devices = devices;
            this.zones = zones;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Panel <mac 12 hex digits> <password 6 digits> <devices> <zones per device>");
                return;
            }
            PanelServer panel = new PanelServer(args[0], args[1], int.Parse(args[2]), int.Parse(args[3]));
            panel.Start();
            Console.WriteLine("panel " + args[0] + " listening on UDP port " + Port + ", Enter ends");
            Console.ReadLine();
            panel.Stop();
        }

        public void Start()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
            Thread thread = new Thread(Receive);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            udp.Close();
        }

        void Receive()
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame;
                try
                {
                    frame = udp.Receive(ref from);
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                try
                {
                    Answer(frame, from);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        void Answer(byte[] frame, IPEndPoint from)
        {
            // Only whole 0x46 command frames for this panel, with a right checksum, are taken.
            if (frame.Length < 18 || frame[0] != frame.Length || frame[6] != 0x46
                || frame[frame.Length - 1] != Checksum(frame) || !Same(frame, 8, mac))
                return;
            byte[] ack = new byte[8];
            ack[0] = 8;
            Array.Copy(frame, 1, ack, 1, 5);
            ack[6] = 0xC6;
            ack[7] = Checksum(ack);
            Send(ack, from);

            int devNo, zoneNo;
            switch (frame[7])
            {
                case 0x04:
                    Send(Reply(frame, 0x04, new byte[] { (byte)(Same(frame, 14, password) ? 0 : 1) }), from);
                    break;
                case 0x00:
                    if (frame.Length < 22) return;
                    devNo = frame[18] + frame[19] * 256;
                    zoneNo = frame[20] + frame[21] * 256;
                    if (frame[17] == 0)
                        SendList(frame, from);
                    else if (frame[17] == 2)
                        SendName(frame, from, 0, devNo, 0);
                    else if (frame[17] == 3)
                        SendName(frame, from, 1, devNo, zoneNo);
                    break;
                case 0x03:
                    // The acknowledgement is the whole reply to a name write.
                    if (frame.Length < 24) return;
                    devNo = frame[19] + frame[20] * 256;
                    zoneNo = frame[21] + frame[22] * 256;
                    string name = Encoding.GetEncoding("gb2312").GetString(frame, 23, frame.Length - 24);
                    if (Exists(frame[18], devNo, zoneNo))
                        names[Key(frame[18], devNo, zoneNo)] = name;
                    break;
            }
        }

        void SendList(byte[] frame, IPEndPoint from)
        {
            int sent = 0;
            do
            {
                int count = Math.Min(ListPerFrame, devices - sent);
                byte[] body = new byte[3 + count * 4];
                body[0] = (byte)(sent + count >= devices ? 2 : 1);
                body[1] = (byte)(devices & 0xff);
                body[2] = (byte)(devices >> 8);
                for (int i = 0; i < count; i++)
                {
                    int devNo = sent + i + 1;
                    body[3 + i * 4] = (byte)(devNo & 0xff);
                    body[4 + i * 4] = (byte)(devNo >> 8);
                    body[5 + i * 4] = (byte)(zones & 0xff);
                    body[6 + i * 4] = (byte)(zones >> 8);
                }
                Send(Reply(frame, 0x01, body), from);
                sent += count;
            } while (sent < devices);
        }

        void SendName(byte[] frame, IPEndPoint from, byte type, int devNo, int zoneNo)
        {
            string name;
            names.TryGetValue(Key(type, devNo, zoneNo), out name);
            byte[] text = Encoding.GetEncoding("gb2312").GetBytes(name ?? "");
            // Then the name's 0x00, after which HanldData.UpDevName stops reading.
            byte[] body = new byte[6 + text.Length + 1];
            body[0] = 2;
            body[1] = type;
            body[2] = (byte)(devNo & 0xff);
            body[3] = (byte)(devNo >> 8);
            body[4] = (byte)(zoneNo & 0xff);
            body[5] = (byte)(zoneNo >> 8);
            Array.Copy(text, 0, body, 6, text.Length);
            Send(Reply(frame, 0x02, body), from);
        }

        bool Exists(byte type, int devNo, int zoneNo)
        {
            return devNo >= 1 && devNo <= devices && (type == 0 || (zoneNo >= 0 && zoneNo < zones));
        }

        static string Key(byte type, int devNo, int zoneNo)
        {
            return type + ":" + devNo + ":" + (type == 0 ? 0 : zoneNo);
        }

        /// <summary>
        /// A 0x46 frame: the request's header bytes 1-5, the reply type in byte 7, the panel's MAC
        /// at 8-13, bytes 14-16 zero, the body from byte 17 and the checksum last.
        /// </summary>
        byte[] Reply(byte[] request, byte type, byte[] body)
        {
            byte[] tmp = new byte[17 + body.Length + 1];
            tmp[0] = (byte)tmp.Length;
            Array.Copy(request, 1, tmp, 1, 5);
            tmp[6] = 0x46;
            tmp[7] = type;
            Array.Copy(mac, 0, tmp, 8, 6);
            Array.Copy(body, 0, tmp, 17, body.Length);
            tmp[tmp.Length - 1] = Checksum(tmp);
            return tmp;
        }

        void Send(byte[] frame, IPEndPoint to)
        {
            udp.Send(frame, frame.Length, to);
        }

        /// <summary>
        /// The low byte of the sum of every byte before the last, as Globel.calculateChecksum.
        /// </summary>
        static byte Checksum(byte[] frame)
        {
            int sum = 0;
            for (int i = 0; i < frame[0] - 1; i++)
                sum += frame[i];
            return (byte)(sum & 0xff);
        }

        static bool Same(byte[] frame, int at, byte[] value)
        {
            for (int i = 0; i < value.Length; i++)
                if (frame[at + i] != value[i]) return false;
            return true;
        }

        /// <summary>
        /// Hex pairs to bytes, as GetData packs the MAC and the password.
        /// </summary>
        static byte[] Pack(string hex, int count)
        {
            byte[] tmp = new byte[count];
            for (int i = 0; i < count; i++)
                tmp[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return tmp;
        }
    }
}
