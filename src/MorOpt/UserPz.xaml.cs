/*
 * Dialog that edits the stored user name, password and remember-password flag in
 * Globel.configAttr, and saves them to the config file when any of them changed.
 */
using HySkin;
using deviceNameCfg.Common;
using System.Windows;

namespace deviceNameCfg.MorOpt
{
    /// <summary>
    /// UserPz.xaml 的交互逻辑
    /// </summary>
    public partial class UserPz : HyWindow
    {
        public UserPz()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            userName.Text = Globel.configAttr.Name;
            userPass.Text = Globel.configAttr.Password;
            // RemPass holds 1 for checked and 0 otherwise; only 1 checks the box.
            if (Globel.configAttr.RemPass == 1)
                remPass.IsChecked = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Both fields must be non-empty before anything is compared or saved.
            if (string.IsNullOrEmpty(userName.Text) || string.IsNullOrEmpty(userPass.Text))
            {
                MsgBox.Show(3, "用户名称或者密码不能为空");
                return;
            }
            int remPassR = 0;
            if (remPass.IsChecked == true)
                remPassR = 1;
            // Identical values skip WriteConfig; the dialog returns true either way.
            if (userName.Text == Globel.configAttr.Name && userPass.Text == Globel.configAttr.Password
                && remPassR == Globel.configAttr.RemPass)
            {
            }
            else
            {
                Globel.configAttr.RemPass = remPassR;
                Globel.configAttr.Name = userName.Text;
                Globel.configAttr.Password = userPass.Text;
                FileHelp.WriteConfig(Globel.configAttr);
            }

            DialogResult = true;
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
