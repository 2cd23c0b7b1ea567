/*
 * Modal dialog that collects a zone-name template and a count for batch configuration; the caller
 * reads _ZoneName and _Number after DialogResult is true. The tip explains {%d} numbering, but the
 * dialog returns the template text unchanged.
 */
using HySkin;
using deviceNameCfg.Common;
using System.Text;
using System.Windows;

namespace deviceNameCfg.MorOpt
{
    /// <summary>
    /// BatchPzZoneName.xaml 的交互逻辑
    /// </summary>
    public partial class BatchPzZoneName : HyWindow
    {
        public int _Number = 0;
        public string _ZoneName = "";
        public BatchPzZoneName(string name)
        {
            InitializeComponent();
            devName.Text = name;
            Number.Text = "1";

            StringBuilder layOut = new StringBuilder();
            layOut.Append("提示：");
            layOut.Append("如果防区名称中存在{%d},d为一个整数时，会按顺序使用编号替代{%d}\r\n");
            layOut.Append("例如：防区名称为：防区{%5}，配置数量为：2，则配置后的两个防区名称分别为：防区5、防区6");
            layOut.Append("\r\n{%d}最多2个");

            TipTxt.Text = layOut.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(devName.Text))
            {
                MsgBox.Show(3, "防区名称为空");
                return;
            }

            // The count must pass Globel.IsInt and lie in 1 to 254, e.g. "5" is accepted, while
            // "0" or "255" shows the warning and keeps the dialog open.
            if (string.IsNullOrEmpty(Number.Text) || !Globel.IsInt(Number.Text))
            {
                MsgBox.Show(3, "配置数量应为1——254的数字");
                return;
            }

            var number = int.Parse(Number.Text);
            if (number < 1 || number > 254)
            {
                MsgBox.Show(3, "配置数量应为1——254的数字");
                return;
            }

            _Number = number;
            _ZoneName = devName.Text;

            // Setting DialogResult closes a dialog opened with ShowDialog.
            DialogResult = true;
        }
    }
}
