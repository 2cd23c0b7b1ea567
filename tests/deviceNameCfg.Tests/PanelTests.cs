/*
 * Runs the program's UDP engine against a PanelServer on loopback. EngineFixture starts the panel,
 * points Globel at it, opens the program's socket and send thread, and subscribes Reply to the
 * RcList events of SendUdp and of a HanldData instance. xUnit shares that one fixture across every
 * class in the "panel" collection. Each test calls Run, which resets the shared static state,
 * queues frames and blocks on the reply queue until a reply ends the operation or a wait runs out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using deviceNameCfg.Common;
using deviceNameCfg.Model;
using Panel;
using Xunit;

namespace deviceNameCfg.Tests
{
    /// <summary>
    /// One engine and one stand-in panel for all panel tests, started as MainWindow starts the
    /// engine when it loads and ended as the program closes. Needs the README's network namespace.
    /// </summary>
    public class EngineFixture : IDisposable
    {
        public const string Mac = "A1B2C3D4E5F6";
        public const string Password = "123456";
        // More devices than one list frame holds.
        public const int Devices = 70;
        public const int Zones = 3;

        readonly PanelServer panel = new PanelServer(Mac, Password, Devices, Zones);
        /// <summary>
        /// Reply fills this queue on the engine's threads, and Run drains it on the test thread,
        /// blocking while it is empty.
        /// </summary>
        readonly BlockingCollection<(DeviceInfo Device, string ErrMsg, bool IsWC, bool IsFk)> replies = new BlockingCollection<(DeviceInfo, string, bool, bool)>();

        public EngineFixture()
        {
            panel.Start();
            // Loopback and PanelServer.Port direct the program's frames to the panel started
            // above.
            Globel._Network = new Network { IP = "127.0.0.1" };
            Globel._MPort = PanelServer.Port;
            // A null client from GetUdp fails the fixture's constructor, so every test in the
            // collection fails with it.
            Assert.NotNull(CallBackUdp.GetUdp(Globel._SPort, out string errMsg));
            SendUdp.InitThread();
            SendUdp.RcList += Reply;
            HanldData hd = new HanldData();
            // Both sources raise RcList with the same signature, so acknowledgements, answers and
            // timeouts all reach one queue in arrival order.
            hd.RcList += Reply;
        }

        /// <summary>
        /// Stands where MainWindow.sListDataRC stands: a reply from the panel marks it online and
        /// gives its IP.
        /// </summary>
        void Reply(DeviceInfo rcvData, bool isWC, bool isFk)
        {
            // Only replies carrying the configured MAC touch Globel._CfgDevice; Online = 1 makes
            // the next Run skip the key exchange, because of the Online == 0 check in Run.
            if (rcvData != null && rcvData.Mac == Globel._CfgDevice.Mac)
            {
                Globel._CfgDevice.Online = 1;
                // An empty IP leaves the address already known, which the check on
                // Globel._CfgDevice.IP in WriteAfterAnswerTimeoutEndsOnTheWriteAnswers depends on.
                if (!string.IsNullOrEmpty(rcvData.IP)) Globel._CfgDevice.IP = rcvData.IP;
            }
            // The reply is SendUdp.Device, which later replies change: its text is kept as it was.
            replies.Add((rcvData, rcvData?.ErrMsg, isWC, isFk));
        }

        /// <summary>
        /// Sets up an operation as the MainWindow handlers do (with a new panel object, as
        /// getInfo_Click makes, when one is given), queues the key exchange when the panel is not
        /// online, then the frames, and gives the replies up to the one that ends it.
        /// </summary>
        public List<(DeviceInfo Device, string ErrMsg, bool IsWC, bool IsFk)> Run(int cfgNo, DeviceInfo cfgDevice, Func<DeviceInfo, bool> done, params byte[][] frames)
        {
            // Replies left over from an earlier run are dropped so that none of them can end this
            // one.
            while (replies.TryTake(out _)) { }
            // A null cfgDevice keeps the current panel object, with its Online flag and IP from
            // earlier runs.
            if (cfgDevice != null)
                Globel._CfgDevice = cfgDevice;
            // A fresh Device per run, so the done checks, such as Zones.Count == 2, see only this
            // run's entries.
            SendUdp.Device = new DeviceInfo();
            SendUdp.CfgNo = cfgNo;
            Globel._Arrbuf.Clear();
            // When the panel is offline, the key frame goes first and has no BackNum, while the
            // work frames after it get BackNum 1.
            if (Globel._CfgDevice.Online == 0)
                SendUdp.addSendCmd(new SendData { Data = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password), Mac = Globel._CfgDevice.Mac });
            foreach (byte[] frame in frames)
                SendUdp.addSendCmd(new SendData { Data = frame, Mac = Globel._CfgDevice.Mac, BackNum = 1 });

            var got = new List<(DeviceInfo Device, string ErrMsg, bool IsWC, bool IsFk)>();
            // The 8000 ms limit applies to each wait, not to the whole run. A run ends at the
            // first IsWC reply whose device is null (a timeout) or passes done, so an IsWC reply
            // that comes before both write entries are in is kept, and the loop waits on.
            while (replies.TryTake(out var reply, 8000))
            {
                got.Add(reply);
                if (reply.IsWC && (reply.Device == null || done(reply.Device)))
                    return got;
            }
            throw new TimeoutException("no reply ended the operation");
        }

        public void Dispose()
        {
            Globel.Exit = true;
            SendUdp.CloseThread();
            CallBackUdp.CloseUdp();
            panel.Stop();
        }
    }

    /// <summary>
    /// Every class marked [Collection("panel")] gets this one EngineFixture, which is built before
    /// its first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("panel")]
    public class PanelCollection : ICollectionFixture<EngineFixture> { }

    [Collection("panel")]
    public class PanelTests
    {
        readonly EngineFixture engine;

        public PanelTests(EngineFixture engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The defaults match the panel, so only tests that pass other values get a failure from
        /// it.
        /// </summary>
        static DeviceInfo CfgDevice(string mac = EngineFixture.Mac, string password = EngineFixture.Password)
        {
            return new DeviceInfo { Mac = mac, Password = password };
        }

        static byte[] Read(byte type, int devNo, int zoneNo, string mac = EngineFixture.Mac, string password = EngineFixture.Password)
        {
            return GetData.GetDevAndZoneNum(mac, password, type, devNo, zoneNo);
        }

        static byte[] Write(string name, byte setType, byte nameType, int devNo, int zoneNo)
        {
            return GetData.SetDevAndZoneName(EngineFixture.Mac, EngineFixture.Password, name, setType, nameType, devNo, zoneNo);
        }

        [Fact]
        public void DeviceListGivesEveryDeviceWithItsZones()
        {
            // cfgNo 1 with a type 0 read asks for the whole device list; done is always true, so
            // the first IsWC reply ends the run.
            var replies = engine.Run(1, CfgDevice(), d => true, Read(0, 0, 0));

            // The first reply is the key feedback: IsFk is set and it does not end the run.
            Assert.Equal(("密码正确", false, true), (replies[0].ErrMsg, replies[0].IsWC, replies[0].IsFk));
            Assert.Equal(("正在获取信息...", false), (replies[1].ErrMsg, replies[1].IsWC));
            DeviceInfo list = replies.Last().Device;
            // 70 devices at 58 per list frame arrive as two frames, 58 and 12; ChildNum 70 and
            // devices numbered 1 to 70 show the two frames were joined.
            Assert.Equal(("获取信息完成", "01", EngineFixture.Devices), (list.ErrMsg, list.CmdType, list.ChildNum));
            Assert.Equal(Enumerable.Range(1, EngineFixture.Devices), list.Zones.Select(d => d.DevNo));
            // The panel sends only a zone count of 3, and each device's zones come back numbered
            // 0, 1, 2.
            Assert.All(list.Zones, d => Assert.Equal(new[] { 0, 1, 2 }, d.Zones.Select(z => z.ZoneNo)));
            Assert.Equal(1, Globel._CfgDevice.Online);
        }

        [Fact]
        public void WrongPasswordEndsTheRun()
        {
            // The panel answers the 0x04 key frame with body byte 1 when the password differs, and
            // that single reply ends the run.
            var replies = engine.Run(1, CfgDevice(password: "654321"), d => true, Read(0, 0, 0, password: "654321"));

            Assert.Single(replies);
            Assert.Equal(("密码错误", true, true), (replies[0].ErrMsg, replies[0].IsWC, replies[0].IsFk));
            Assert.Equal("密码错误", SendUdp.SendErrMsg);
            // The read frame that was queued behind the key frame is dropped, and 1.5 seconds
            // later no device list has arrived either.
            Assert.True(SendUdp.IsEmpty());
            System.Threading.Thread.Sleep(1500);
            Assert.Null(SendUdp.Device.Zones);
        }

        [Fact]
        public void WriteNamesIsAcknowledgedEntryByEntry()
        {
            // cfgNo 3 writes names; the panel answers a write only with its 0xC6 acknowledgement,
            // and done waits until both entries are in.
            var replies = engine.Run(3, CfgDevice(), d => d.Zones.Count == 2,
                Write("一号楼", 1, 0, 1, 0), Write("东门", 2, 1, 1, 2));

            DeviceInfo done = replies.Last().Device;
            Assert.Equal(("配置名称完成", "03"), (done.ErrMsg, done.CmdType));
            // Entries keep the order written, and DevType takes the nameType argument (0, then 1),
            // not setType.
            Assert.Equal(new[] { (1, 0, 0), (1, 2, 1) }, done.Zones.Select(z => (z.DevNo, z.ZoneNo, z.DevType)));
        }

        [Fact]
        public void WriteAfterAnswerTimeoutEndsOnTheWriteAnswers()
        {
            // This run brings the panel online and stores its IP.
            engine.Run(1, CfgDevice(), d => true, Read(0, 0, 0));
            // The fault is a race between the receive and send threads: three rounds catch it.
            for (int round = 0; round < 3; round++)
            {
                // As sListDataRC leaves the panel after an answer timeout: offline, its IP kept.
                Globel._CfgDevice.Online = 0;
                // The IP from the first run must survive, so the key exchange repeats with the
                // address already known.
                Assert.False(string.IsNullOrEmpty(Globel._CfgDevice.IP));

                // Online 0 makes Run queue the key frame again; done also requires CmdType "03",
                // so only the write result ends the run.
                var replies = engine.Run(3, null, d => d.CmdType == "03" && d.Zones.Count == 2,
                    Write("三号", 1, 0, 3, 0), Write("Lobby B", 2, 0, 4, 0));

                DeviceInfo done = replies.Last().Device;
                Assert.Equal("配置名称完成", done.ErrMsg);
                Assert.Equal(new[] { 3, 4 }, done.Zones.Select(z => z.DevNo));
            }
        }

        [Fact]
        public void ReadNamesGivesWhatWasWritten()
        {
            // These device and zone numbers are within the panel's 70 devices and 3 zones, so the
            // panel stores both names.
            engine.Run(3, CfgDevice(), d => d.Zones.Count == 2, Write("二号楼", 1, 0, 2, 0), Write("北门 B", 2, 1, 2, 1));

            // Types 2 and 3 read a device name and a zone name; the panel is online from the write
            // run, so Run queues no key frame.
            var replies = engine.Run(2, null, d => d.Zones.Count == 2, Read(2, 2, 0), Read(3, 2, 1));

            DeviceInfo done = replies.Last().Device;
            Assert.Equal(("获取名称完成", "02"), (done.ErrMsg, done.CmdType));
            // The name with a space comes back whole through GB2312.
            Assert.Equal(new[] { (2, 0, 0, "二号楼"), (2, 1, 1, "北门 B") }, done.Zones.Select(z => (z.DevNo, z.ZoneNo, z.DevType, z.DevName)));
        }

        [Fact]
        public void NoPanelTimesOutAfterThreeSends()
        {
            // The panel drops every frame whose MAC differs from its own, so nothing answers these
            // frames.
            var replies = engine.Run(1, CfgDevice("0A0B0C0D0E0F"), d => true, Read(0, 0, 0, "0A0B0C0D0E0F"));

            // The timeout is the only reply: no device, IsWC set, IsFk clear.
            Assert.Equal((null, true, false), (replies.Single().Device, replies.Single().IsWC, replies.Single().IsFk));
            Assert.EndsWith("等待应答超时", SendUdp.SendErrMsg);
            // The error text names the key frame, which was first in the queue, and ends with the
            // timeout text.
            Assert.StartsWith("获取密码反馈命令，", SendUdp.SendErrMsg);
        }

        [Fact]
        public void OnlyWholeDatagramsAreAnswered()
        {
            // A frame from a panel that no test configures, as a whole datagram and cut short.
            byte[] frame = GetData.GetFK("0F0E0D0C0B0A", EngineFixture.Password);
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Without a timeout, the last Receive would block forever instead of throwing.
                peer.Client.ReceiveTimeout = 1000;
                IPEndPoint program = new IPEndPoint(IPAddress.Loopback, Globel._SPort), from = null;
                // A 3-byte cut, a 15-byte cut, then the whole frame, all sent to the program's own
                // port, not the panel's.
                peer.Send(frame, 3, program);
                peer.Send(frame, 15, program);
                peer.Send(frame, frame.Length, program);

                byte[] ack = peer.Receive(ref from);
                // The program acknowledges as PanelServer.Answer does: length 8, header bytes 1-5
                // copied, then 0xC6. The checksum byte is not compared.
                Assert.Equal(new byte[] { 8, 0xFF, 0xFF, 0, 0, 0, 0xC6 }, ack.Take(7));
                // No second datagram arrives within the second, so the two short datagrams got no
                // acknowledgement.
                Assert.Throws<SocketException>(() => peer.Receive(ref from));
            }
        }

        [Fact]
        public void ChosenAdapterIsBoundAgain()
        {
            // Closing the engine's socket frees Globel._SPort so that another client can take it.
            CallBackUdp.CloseUdp();
            using (UdpClient taken = new UdpClient(new IPEndPoint(IPAddress.Loopback, Globel._SPort)))
            {
                // While the port is held, AutoNetwork gives null and an error text beginning
                // "udp连接失败".
                Assert.Null(Globel.AutoNetwork(new Network { IP = "127.0.0.1" }, out string errMsg));
                Assert.StartsWith("udp连接失败", errMsg);
            }

            Network net = new Network { IP = "127.0.0.1" };
            // Once the port is free, AutoNetwork binds loopback at _SPort, stores the Network it
            // was given in Globel._Network and sets IsBinding.
            UdpClient udp = Globel.AutoNetwork(net, out string error);
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, Globel._SPort), udp.Client.LocalEndPoint);
            Assert.Same(net, Globel._Network);
            Assert.True(net.IsBinding);

            // A name read still completes after rebinding, so the engine works on the new socket.
            var replies = engine.Run(2, CfgDevice(), d => true, Read(2, 1, 0));
            Assert.Equal("获取名称完成", replies.Last().Device.ErrMsg);
        }
    }
}
