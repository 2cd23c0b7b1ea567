/*
 * Helpers that run work off the UI thread or push it back onto the WPF dispatcher of
 * Application.Current. Start uses a dedicated background thread. Each SetUiControl variant hops
 * through a thread-pool thread, which installs a dispatcher synchronization context and hands
 * action to the UI thread; the variants differ only in who waits for it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace deviceNameCfg.Common
{

    /// <summary>
    /// 线程辅助类
    /// </summary>
    public class ThreadHelp
    {
        /// <summary>
        /// 方法无传入参数无返回值
        /// </summary>
        public static void Start(Action action)
        {
            Thread thread = new Thread(delegate ()
           {
               action();
           });
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 设置UI控件异步，不等待
        /// </summary>
        /// <param name="action"></param>
        public static void SetUiControl(Action action)
        {
            ThreadPool.QueueUserWorkItem(y =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(s =>
                {
                    action();
                }, null);
            });
        }

        /// <summary>
        /// 设置UI控件同步，等待完成后，工作线程才执行下一句代码，
        /// 若action内容过长会导致主线程长时间被阻塞导致界面卡顿。
        /// 界面自身线程同步方法
        /// </summary>
        /// <param name="action"></param>
        public static void SetUiControlWait(Action action)
        {
            // The caller returns once the work item is queued; the blocking Send and the Wait
            // happen on pool threads, which stay occupied until action has finished on the UI
            // thread.
            ThreadPool.QueueUserWorkItem(x => Task.Run(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Send(s =>
                {
                    action();
                }, null);
            }).Wait());
        }

        /// <summary>
        /// 设置UI控件异步且等待，工作线程执行消息顺序发送，但执行下一句代码时，界面还未执行消息
        /// 调用外部窗体线程再调用界面，方法异步方法
        /// </summary>
        /// <param name="action"></param>
        public static void SetUiControlWait2(System.Action action)
        {
            System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(y =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(s =>
                {
                    action();
                    mre.Set();
                }, null);
            });
            // The caller blocks here until the posted action has run on the UI thread and set the
            // event.
            mre.WaitOne();
            mre.Dispose();
        }
    }
}
