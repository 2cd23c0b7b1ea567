/*
 * Dialog for three zone options, stored in Globel.configAttr: whether refreshing, configuring and
 * exporting devices also include zones. Each option is a T/F pair, and Init checks the member that
 * matches the current setting. Confirming checks that each pair has a choice, then saves the
 * config file only when a value changed.
 */
using deviceNameCfg.Common;
using HySkin;
using System.Windows;

namespace deviceNameCfg.MorOpt
{
    /// <summary>
    /// OtherPz.xaml 的交互逻辑
    /// </summary>
    public partial class OtherPz : HyWindow
    {
        public OtherPz()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            if (Globel.configAttr.IsFreshZone)
            {
                FreshT.IsChecked = true;
                FreshF.IsChecked = false;
            }
            else
            {
                FreshT.IsChecked = false;
                FreshF.IsChecked = true;
            }

            if (Globel.configAttr.IsCfgZone)
            {
                CfgT.IsChecked = true;
                CfgF.IsChecked = false;
            }
            else
            {
                CfgT.IsChecked = false;
                CfgF.IsChecked = true;
            }

            if (Globel.configAttr.IsOutPutZone)
            {
                OutPutT.IsChecked = true;
                OutPutF.IsChecked = false;
            }
            else
            {
                OutPutT.IsChecked = false;
                OutPutF.IsChecked = true;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // A pair with neither member checked blocks saving with a prompt naming the missing
            // choice.
            if (FreshT.IsChecked == false && FreshF.IsChecked == false)
            {
                MsgBox.Show(3, "请选择刷新设备时是否刷新防区");
                return;
            }

            if (CfgT.IsChecked == false && CfgF.IsChecked == false)
            {
                MsgBox.Show(3, "请选择配置设备时是否配置防区");
                return;
            }

            if (OutPutT.IsChecked == false && OutPutF.IsChecked == false)
            {
                MsgBox.Show(3, "请选择导出设备时是否导出防区");
                return;
            }

            var outPutZoneR = false;
            var freshZoneR = false;
            var cfgZoneR = false;

            // Only an explicit true on a T control yields true; anything else keeps that option
            // false.
            if (FreshT.IsChecked == true)
                freshZoneR = true;

            if (OutPutT.IsChecked == true)
                outPutZoneR = true;

            if (CfgT.IsChecked == true)
                cfgZoneR = true;

            // Unchanged settings skip WriteConfig, so the file is written only on a real change;
            // the dialog returns true either way.
            if (freshZoneR == Globel.configAttr.IsFreshZone && outPutZoneR == Globel.configAttr.IsOutPutZone
                && cfgZoneR == Globel.configAttr.IsCfgZone)
            {
            }
            else
            {
                Globel.configAttr.IsOutPutZone = outPutZoneR;
                Globel.configAttr.IsFreshZone = freshZoneR;
                Globel.configAttr.IsCfgZone = cfgZoneR;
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
