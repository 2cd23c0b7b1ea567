/*
 * Buffers log lines in memory and appends them to a date-named file once a second. RevLog stores
 * each line in a fixed ring of 30000 slots under QueueLock. GetUdpLog takes lines back in order
 * under the same lock. The timer that Init sets up drains the ring into the file, so nothing
 * reaches disk before Init runs.
 */
using deviceNameCfg.Model;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;

namespace deviceNameCfg.Common
{
    public class LogHelper
    {
        private static System.Timers.Timer Log_Timer = new System.Timers.Timer();
        private static string FilePath;

        public static string[] LogList = new String[MaxQueueLen];

        public static int QueueRevIndex = 0;
        public static int QueueSaveIndex = 0;
        public const int MaxQueueLen = 30000;
        public static object QueueLock = new object();

        private static StringBuilder StrLog = new StringBuilder();
        public static void RevLog(string log)
        {
           
            lock (QueueLock)
            {
                LogList[QueueRevIndex] = log;
                QueueRevIndex++;
                // If 30000 lines arrive before the timer drains them, QueueRevIndex catches up
                // with QueueSaveIndex and the queued lines read as empty.
                if (QueueRevIndex >= MaxQueueLen)
                    QueueRevIndex = 0;
            }

        }

        public static string GetUdpLog()
        {

            lock (QueueLock)
            {
                if (QueueRevIndex == QueueSaveIndex)
                    return null;
                string log = LogList[QueueSaveIndex];
                QueueSaveIndex++;
                if (QueueSaveIndex >= MaxQueueLen)
                    QueueSaveIndex = 0;
                return log;
            }
        }

        public static void Init()
        {
            Log_Timer.Interval = 1000;
            Log_Timer.AutoReset = true;
            Log_Timer.Enabled = true;
            Log_Timer.Elapsed += LogSaveTask;
            // The date is read once, so lines keep going to the same file after midnight.
            FilePath = ".\\log\\"+DateTime.Now.Year+"-" + DateTime.Now.Month + "-" + DateTime.Now.Day + ".txt"; 

        }

        private static void LogSaveTask(object sender, ElapsedEventArgs e)
        {
            StrLog.Clear();
            string log;
            int num = 0;
            while ((log = GetUdpLog()) != null)
            {
                StrLog.Append(log).Append("\r\n");
                num++;
                // At most 5001 lines are written per tick; the rest wait for the next one.
                if (num > 5000)
                {
                    break;
                }
            }
            using (StreamWriter w = File.AppendText(FilePath))
            {
                w.Write(StrLog);
                w.Flush();
                w.Close();
                w.Dispose();
            }

        }

        public static void CloseTask()
        {
            if (Log_Timer != null)
            {
                Log_Timer.Stop();
                Log_Timer.Close();
            }
        }



    }
}
