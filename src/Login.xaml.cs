/*
 * Checks typed credentials against the name and password held in Common.Globel.configAttr and
 * opens MainWindow when they match. Closing or cancelling this window ends the whole process.
 */
using System;

namespace deviceNameCfg
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : HySkin.HyWindow
    {
        public Login()
        {
            InitializeComponent();
            Init();
        }


        private void Init()
        {
            // Pre-fills the user name from the loaded configuration.
            this.txtUser.Text = Common.Globel.configAttr.Name;
        }



        private void BtnLogin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both inputs are trimmed before an exact, case-sensitive comparison with the stored
            // values.
            if (Common.Globel.configAttr.Name == this.txtUser.Text.Trim() && Common.Globel.configAttr.Password == this.txtpwd.Password.Trim())
            {
                // The login window is hidden rather than closed, then MainWindow is shown modally
                // and kept in Common.Globel.Window.
                this.Hide();
                Common.Globel.Window = new MainWindow();
                Common.Globel.Window.ShowDialog();
            }
            else
            {
                MsgBox.Show(3,"登陆失败");
                
            }
        }


        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
            // Environment.Exit ends the process directly instead of waiting for the WPF shutdown
            // mode.
            Environment.Exit(0);
        }

        private void HyWindow_Closed(object sender, EventArgs e)
        {
            this.Close();
            Environment.Exit(0);
        }
    }
}
