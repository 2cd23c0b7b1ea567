/*
 * Shows a modal-style progress window whose bar is bound to a shared Model.ProcessCom kept in
 * Common.Globel. SetType chooses the waiting message and resets progress; callers then report
 * progress through ChangeText. When progress reaches 100 the window either hides itself after a
 * short delay or swaps the bar for a confirm button that hides it.
 */
using System.Threading.Tasks;
using System.Windows;

namespace deviceNameCfg
{
    /// <summary>
    /// WdProcess.xaml 的交互逻辑
    /// </summary>
    public partial class WdProcess : Window
    {
        /// <summary>
        /// 窗口显示的类型@1,初始化隐藏设备@2名称获取@3名称配置隐藏系统1@4刷新任务
        /// </summary>
        private int _Type;
        public WdProcess()
        {
            InitializeComponent();
            // Each new window replaces the global ProcessCom, so progress updates reach only the
            // most recently created window.
            Common.Globel.ProcessCom = new Model.ProcessCom();
            this.gdLogininfo.DataContext = Common.Globel.ProcessCom;

        }

        /// <summary>
        /// 类型@1,初始化隐藏设备@2名称获取@3名称配置隐藏系统1@4刷新任务
        /// </summary>
        /// <param name="type"></param>
        public void SetType(int type)
        {
            _Type = type;
            // Types 1 to 3 pick specific messages; any other value, not only 4, shows the refresh
            // message.
            if (_Type == 1)
                TipContent.Text = "正在获取设备、防区信息请等待...";
            else if (_Type == 2)
                TipContent.Text = "正在获取名称请等待...";
            else if (_Type == 3)
                TipContent.Text = "正在配置名称请等待...";
            else
                TipContent.Text = "正在刷新请等待...";
            Common.Globel.ProcessCom.InitLoading = 0;
        }

        /// <summary>
        /// 更改窗口显示内容
        /// </summary>
        /// <param name="text">提示内容，可以为空</param>
        /// <param name="proce">进度，-1表示不更新</param>
        /// <param name="waitCount">第count个任务</param>
        /// <param name="count">任务总数</param>
        public void ChangeText(string text, int proce , int waitCount, int count)
        {
            if(proce != -1)
                Common.Globel.ProcessCom.InitLoading = proce;
            if (!string.IsNullOrEmpty(text))
                TipContent.Text = text;
            // Shows the total first, for example count 10 and waitCount 3 display "10 / 3".
            TipNumber.Text = count.ToString() + " / " + waitCount.ToString();

            // A proce of -1 never reaches this branch, so only a real progress of 100 or more
            // starts the delayed hide.
            if (proce >= 100)
            {
                Init();
            }
        }
        /// <summary>
        /// 更改窗口显示内容
        /// </summary>
        /// <param name="text"></param>
        /// <param name="proce"></param>
        /// <param name="isShow">进度完成后是否显示确认按键</param>
        public void ChangeText(string text, int proce,bool isShow = false)
        {
            if (proce != -1)
                Common.Globel.ProcessCom.InitLoading = proce;
            if (!string.IsNullOrEmpty(text))
                TipContent.Text = text;
            // This overload clears the task counter shown by the other ChangeText.
            TipNumber.Text = "";
            if (proce >= 100)
            {
                // With isShow the window stays open with the confirm button; otherwise it hides
                // itself after the delay.
                if (isShow)
                {
                    Progre.Visibility = Visibility.Collapsed;
                    Confirm.Visibility = Visibility.Visible;
                }
                else
                    Init();
            }           
        }

        private async void Init()
        {
            // The 1200 ms wait lets the full bar stay visible before progress is reset and the
            // window hidden; the window is hidden, not closed, so it can be shown again.
            await Task.Delay(1200);
            Common.Globel.ProcessCom.InitLoading = 0;
            Hide();
        }

        private void WdIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Restores the progress bar layout and resets progress so the next run starts from a
            // clean state.
            Progre.Visibility = Visibility.Visible;
            Confirm.Visibility = Visibility.Collapsed;
            Common.Globel.ProcessCom.InitLoading = 0;
            Hide();
        }
    }

    
}
