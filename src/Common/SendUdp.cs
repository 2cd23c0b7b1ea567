/*
 * Sends queued UDP command frames one at a time from a single background loop, and tracks retries
 * and answer timeouts for the frame in flight. addSendCmd copies commands into a static ring
 * buffer. SendTask takes each one with getSendCmd and makes it current, and the receive side
 * reports answers through ValidAnswer, SetCurrData and SetValue. All of this static state is
 * shared across threads and guarded by LockQueue. A failed send or a timeout stores a message in
 * SendErrMsg, drops every queued command and raises RcList; nothing is sent until InitThread
 * starts the loop.
 */
using System;
using System.Threading;
using deviceNameCfg.Model;

namespace deviceNameCfg.Common
{
    /// <summary>
    /// 负责发送UDP的线程
    /// </summary>
    public class SendUdp
    {
        public static bool IsStart = false;
        private static Thread UDPThread = null;

        /// <summary>
        /// 上次发送时间
        /// </summary>
        public static DateTime LastTime;
        /// <summary>
        /// 发送结果
        /// </summary>
        public static string SendErrMsg;

        public static SendData[] SendUDPList = new SendData[MaxQueueLen];
        public static SendData CurrSendData = null;
        /// <summary>
        /// QueueRevIndex is where addSendCmd writes and QueueSaveIndex is where getSendCmd reads;
        /// equal indices mean an empty queue, and both wrap to 0 at MaxQueueLen.
        /// </summary>
        public static int QueueRevIndex = 0;
        public static int QueueSaveIndex = 0;
        public static object LockQueue = new object();

        /// <summary>
        /// 配置回应通知
        /// </summary>
        public static event EventRcList2 RcList;

        public static DeviceInfo Device;

        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="lastTime"></param>
        /// <param name="sendErrMsg"></param>
        /// <param name="waitCount"></param>
        public static void SetValue(DateTime lastTime, string sendErrMsg, int waitCount)
        {
            lock (LockQueue)
            {
                if (sendErrMsg != null)
                    SendErrMsg = sendErrMsg;
                // A waitCount of -1 leaves the current command's BackNum unchanged; any other
                // value replaces it, but only while a command is in flight.
                if (waitCount != -1 && CurrSendData != null)
                    CurrSendData.BackNum = waitCount;
                LastTime = lastTime;
            }
        }

        /// <summary>
        /// 设置当前发送的命令、发送次数或应答标记
        /// </summary>
        /// <param name="send"></param>
        /// <param name="num"></param>
        /// <param name="type"></param>
        public static void SetCurrData(SendData send, int num, int type, int flag)
        {
            lock (LockQueue)
            {
                // type picks the action: 0 makes send the current command (null clears it), 1 sets
                // its send count to num, and 2 sets its answer flag to flag.
                if (type == 0)
                    CurrSendData = send;
                else if (type == 1)
                {
                    if (CurrSendData != null)
                        CurrSendData.Number = num;
                }
                else if (type == 2)
                {
                    if (CurrSendData != null)
                        CurrSendData.IsFlag = flag;
                }
            }
        }

        /// <summary>
        /// 添加需要发送的命令
        /// </summary>
        /// <param name="sendData"></param>
        public static void addSendCmd(SendData sendData)
        {
            lock (LockQueue)
            {
                // Slots are created once and then reused; the fields are copied from sendData, so
                // the caller's object is never queued itself.
                if (SendUDPList[QueueRevIndex] == null)
                {
                    SendUDPList[QueueRevIndex] = new SendData();
                }
                SendUDPList[QueueRevIndex].IsFlag = 2;//需要回复
                SendUDPList[QueueRevIndex].Number = 1;//发送次数
                SendUDPList[QueueRevIndex].Mac = sendData.Mac;
                SendUDPList[QueueRevIndex].Data = sendData.Data;
                SendUDPList[QueueRevIndex].BackNum = sendData.BackNum;  //此命令需要的回复数量
                QueueRevIndex++;
                if (!(QueueRevIndex < MaxQueueLen))
                    QueueRevIndex = 0;
            }
        }

        /// <summary>
        /// 发送的命令
        /// </summary>
        /// <returns></returns>
        public static SendData getSendCmd()
        {
            lock (LockQueue)
            {
                if (QueueSaveIndex == QueueRevIndex)
                    return null;
                SendData sendData = SendUDPList[QueueSaveIndex];
                QueueSaveIndex++;
                if (!(QueueSaveIndex < MaxQueueLen))
                    QueueSaveIndex = 0;
                return sendData;
            }
        }

        public static bool IsEmpty()
        {
            lock (LockQueue)
            {
                return QueueSaveIndex == QueueRevIndex;
            }
        }

        public static void Clear()
        {
            lock (LockQueue)
            {
                CurrSendData = null;
                // Resetting both indices to 0 discards all queued commands.
                QueueSaveIndex = QueueRevIndex = 0;
            }
        }

        public static void InitThread()
        {
            if (IsStart)
                return;
            IsStart = true;
            UDPThread = new Thread(new ThreadStart(SendTask));
            UDPThread.Start();
        }

        public static void CloseThread()
        {
            IsStart = false;
            UDPThread = null;
        }

        /// <summary>
        /// Marks the current command as answered (IsFlag 1) and restarts its timer, so each answer
        /// gives SendTask another 3000 ms before it ends the command; returns false when no command
        /// is in flight.
        /// </summary>
        public static bool ValidAnswer()
        {
            lock (LockQueue)
            {
                if (CurrSendData == null)
                    return false;
                CurrSendData.IsFlag = 1;//有效应答
                LastTime = DateTime.Now;
                return true;
            }
        }

        public const int MaxQueueLen = 10000;
        public static int CfgNo =0;
        private static bool SendData(byte[] data)
        {
            try
            {
                if (CallBackUdp.udp == null)
                {
                    LogHelper.RevLog("UDP连接断开，发送失败");
                    return false;
                }

                var sendIpStr = "255.255.255.255";
                // Frames go to the broadcast address unless byte 7 is not 0x04 and a device with a
                // non-empty IP is configured, in which case they go to that IP; either way they
                // use port Globel._MPort.
                if (data[7] != 0x04 && Globel._CfgDevice!=null && !string.IsNullOrEmpty(Globel._CfgDevice.IP))
                    sendIpStr = Globel._CfgDevice.IP;

                CallBackUdp.udp.Send(data, data.Length, sendIpStr, Globel._MPort);
                string hex = "";
                // Each byte is logged as two lowercase hex digits, e.g. 0x0A becomes "0a".
                for (int i = 0; i < data.Length; i++)
                {
                    string t1 = Convert.ToString(data[i], 16);
                    if (t1.Length == 1)
                    {
                        t1 = "0" + t1;
                    }
                    hex += t1;
                }
                LogHelper.RevLog(DateTime.Now.ToString("HH:mm:ss:FFF") + "发送数据:" + hex+ "发送ip:"+ sendIpStr+"，发送端口:"+ Globel._MPort);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including an index error on a frame shorter than 8 bytes, is
                // logged and reported as a failed send.
                LogHelper.RevLog(DateTime.Now.ToString("HH:mm:ss:FFF") + "发送数据错误:" + ex.Message);
                return false;
            }
        }

        private static void SendTask()
        {
            while (IsStart)
            {
                try
                {
                    // IsFlag 2 means no answer yet and 1 means an answer arrived; with no current
                    // command or with IsFlag 0 the loop dequeues the next one.
                    if (CurrSendData != null && CurrSendData.IsFlag != 0)
                    {
                        var timespan = DateTime.Now - LastTime;
                        double time = timespan.TotalMilliseconds;
                        // An unanswered command is resent every 1000 ms until Number reaches 3:
                        // queued with Number 1, it goes out at 0 ms, again at about 1000 ms
                        // (Number 2) and 2000 ms (Number 3), and at about 3000 ms the else branch
                        // ends it with an answer timeout.
                        if (CurrSendData.IsFlag == 2 && time >= 1000)
                        {
                            //没有收到应答，继续发送
                            if (CurrSendData.Number < 3)
                            {
                                // Restarting the timer before resending makes the next 1000 ms
                                // window start at this send.
                                SetValue(DateTime.Now, null, -1);
                                SetCurrData(null, CurrSendData.Number + 1, 1, 0);

                                bool sendSuccess = SendData(CurrSendData.Data);
                                // A failure drops the current command, stores the error text,
                                // clears the whole queue and raises RcList with null, true, false.
                                if (!sendSuccess)
                                {
                                    SetCurrData(null, 0, 0, 0);
                                    SetValue(DateTime.Now, "UDP出错，发送失败", 0);
                                    Clear();
                                    RcList(null, true, false);
                                }
                            }
                            else
                            {
                                string msg = GetData.GetCmdStr(CurrSendData.Data);
                                SetCurrData(null, 0, 0, 0);
                                SetValue(DateTime.Now, msg+ "等待应答超时", 0);
                                Clear();
                                RcList(null, true, false);
                                LogHelper.RevLog(DateTime.Now.ToString()+ "：发送命令等待应答超时");
                            }
                        }
                        else if (CurrSendData.IsFlag == 1 && time >= 3000)
                        {
                            // When no answer has renewed LastTime for 3000 ms, the command ends
                            // with the same cleanup and a reply-timeout message.
                            string sendCmdStr = GetData.GetCmdStr(CurrSendData.Data);
                            //等待回应帧超时，结束发送函数
                            SetCurrData(null, 0, 0, 0);
                            SetValue(DateTime.Now, sendCmdStr+ "等待回复超时", 0);
                            Clear();
                            RcList(null, true, false);
                            LogHelper.RevLog(DateTime.Now.ToString() + "：等待回复超时");
                        }
                    }
                    else
                    {
                        SendData sendData = getSendCmd();
                        if (sendData != null)
                        {
                            // The command becomes current and LastTime is set before sending, so
                            // an answer that arrives during the send is matched and the retry
                            // window starts here.
                            SetCurrData(sendData, 0, 0, 0);
                            SetValue(DateTime.Now, null, -1);
                            bool sendSuccess = SendData(CurrSendData.Data);
                            if (!sendSuccess)
                            {
                                SetCurrData(null, 0, 0, 0);
                                SetValue(DateTime.Now, "UDP出错，发送失败", 0);
                                Clear();
                                RcList(null, true, false);
                            }
                        }
                        else
                        {
                            // With nothing queued, the loop idles 80 ms between polls.
                            SetCurrData(null, 0, 0, 0);
                            Thread.Sleep(80);
                        }
                    }
                    Thread.Sleep(3);
                }
                catch (Exception ex)
                {
                    LogHelper.RevLog(DateTime.Now.ToString() + "发送线程错误:" + ex.Message);
                }
            }
        }
    }
}
