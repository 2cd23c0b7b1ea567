/*
 * Provides a draggable, topmost message window and the MsgBox helpers that fill it and show it
 * modally. Each helper creates a new WdMsg, sets its title, text, icon and button visibility, then
 * returns true when the dialog result is true. The OK and No buttons set DialogResult, which ends
 * the modal ShowDialog call. Helpers without an icon hide it and widen the message by 100 units
 * with centred text.
 */
using System;
using System.Threading;
using System.Windows;

namespace deviceNameCfg
{
    /// <summary>
    /// WdMsg.xaml 的交互逻辑
    /// </summary>
    public partial class WdMsg : Window
    {
        public WdMsg()
        {
            InitializeComponent();
            // Focus goes to OK so Enter confirms, and Topmost keeps the box above other windows.
            this.btnOk.Focus();
            this.Topmost = true;
        }


        private void WindMove_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove is only started while the left button is down.
                this.DragMove();
            } 
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and becomes the value ShowDialog
            // returns.
            this.DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }

    public static class MsgBox
    {
        /// <summary>
        /// 普通弹窗提示
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool Show(string msg)
        {
            // Only an empty string returns false without showing anything; a null message gives
            // null Length, fails the comparison and still shows the box.
            if (msg?.Length == 0)
            {
                return false;
            }
            WdMsg wd = new WdMsg();  
            wd.Message.Text = msg;
            wd.Ico.Visibility = Visibility.Collapsed;
            wd.Message.Width+= 100;
            wd.Message.TextAlignment = TextAlignment.Center;
            if (wd.ShowDialog().Value)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 需要点击弹窗提示@str=false点击取消按键
        /// </summary>
        /// <param name="title">窗口头部提示文本</param>
        /// <param name="msg">消息内容</param>
        /// <param name="yesNo">yes or no</param>
        /// <param name="okStr">确定按键文本</param>
        /// <param name="noStr">取消按键文本</param>
        /// <returns></returns>
        public static bool Show(string title,string msg, MsgYesOrNo yesNo, string okStr, string noStr)
        {            
            WdMsg wd = new WdMsg();
            wd.title.Text = title;
            wd.Message.Text = msg;
            wd.Ico.Visibility = Visibility.Collapsed;
            wd.Message.Width += 100;
            wd.Message.TextAlignment = TextAlignment.Center;
            wd.btnNo.Visibility = Visibility.Visible;
            wd.btnNo.Content = noStr;
            wd.btnOk.Content = okStr;
            if (wd.ShowDialog().Value)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 需要点击弹窗提示@str=false点击取消按键
        /// </summary>
        /// <param name="ico">图标</param>
        /// <param name="msg">消息内容</param>
        /// <param name="title">窗口头部提示文本</param>
        /// <returns></returns>
        public static bool Show(int ico,string msg, string title = "") {
            if (string.IsNullOrEmpty(title))
            {
                title = "提示";
            }
            WdMsg wd = new WdMsg();
            // The icon number picks a bundled image by name, for example ico 3 loads img/info3.png
            // from the application resources.
            wd.Ico.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/img/info" + ico.ToString() + ".png"));
            wd.title.Text = title;
            wd.Message.Text = msg;
            if (wd.ShowDialog().Value)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 显示消息不需要点击立即关闭
        /// </summary>
        /// <param name="ico"></param>
        /// <param name="msg"></param>
        /// <param name="title"></param>
        public static void ShowAutoClose(int ico, string msg, string title = "")
        {
            if (string.IsNullOrEmpty(title))
            {
                title = "提示";
            }
            WdMsg msgwd = new WdMsg();
            msgwd.Ico.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/img/info" + ico.ToString() + ".png"));
            msgwd.title.Text = title;
            msgwd.Message.Text = msg;
            // The close action is registered before ShowDialog because ShowDialog blocks until the
            // window closes; the action waits 1000 ms and then closes it.
            Common.ThreadHelp.SetUiControl(() =>
            {
                Thread.Sleep(1000);
                msgwd.Close();
            });
            msgwd.ShowDialog();
        }

        /// <summary>
        /// 需要点击弹窗提示@str=false点击取消按键
        /// </summary>
        /// <param name="msg">消息内容</param>
        /// <returns></returns>
        public static bool Show(string msg, MsgYesOrNo yesNo)
        {
            WdMsg wd = new WdMsg();
            wd.Message.Text = msg;
            wd.Ico.Visibility = Visibility.Collapsed;
            wd.Message.Width += 100;
            wd.Message.TextAlignment = TextAlignment.Center;
            wd.btnNo.Visibility = Visibility.Visible;
            if (wd.ShowDialog().Value)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
       
        /// <summary>
        /// 需要点击弹窗提示@str=false点击取消按键
        /// </summary>
        /// <param name="msg">消息内容</param>
        /// <param name="title">窗口头部提示文本</param>
        /// <returns></returns>
        public static bool Show(string title,string msg, MsgYesOrNo yesNo)
        {
            WdMsg wd = new WdMsg();
            wd.title.Text = title;
            wd.Message.Text = msg;
            wd.Ico.Visibility = Visibility.Collapsed;
            wd.Message.Width += 100;
            wd.Message.TextAlignment = TextAlignment.Center;
            wd.btnNo.Visibility = Visibility.Visible;
            if (wd.ShowDialog().Value)
            {
                return true;
            }
            else
            {         
                return false;
            }
        }     

        /// <summary>
        /// 需要点击弹窗提示@str=false点击取消按键
        /// </summary>
        /// <param name="ico"></param>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        /// <param name="yesNo"></param>
        /// <returns></returns>
        public static bool Show(int ico,string title, string msg, MsgYesOrNo yesNo)
        {
            WdMsg wd = new WdMsg();
            wd.Ico.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/img/info" + ico.ToString() + ".png"));
            wd.title.Text = title;
            wd.Message.Text = msg;
            wd.btnNo.Visibility = Visibility.Visible;
       
            if (wd.ShowDialog().Value)
            {
                return true;
            }
            else
            {
               
                return false;
            }
            
        }
    }
}
