/*
 * Lets the user choose which network adapter the program binds to. The grid shows the shared
 * Common.Globel._Networks list, a check box handler clears the mark on the previously chosen
 * entry, and the confirm button rebinds through Common.Globel.AutoNetwork when the chosen IP
 * differs from the current one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace deviceNameCfg
{
    /// <summary>
    /// NetworkCfg.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkCfg : HySkin.HyWindow
    {
        /// <summary>
        /// Tracks the last checked entry; it starts as an empty instance, so the first check clears
        /// the flag only on that placeholder.
        /// </summary>
        private Model.Network _Network = new Model.Network();
        public NetworkCfg()
        {
            InitializeComponent();
          
            // Binds directly to the global list, so IsBinding changes made here are visible to the
            // rest of the program.
            dg_networks.ItemsSource = Common.Globel._Networks;
        }

        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null) return;
            Model.Network network = checkBox.DataContext as Model.Network;
            if (network == null) return;
            // Unchecking the previous entry when a different adapter (by Name) is checked keeps
            // the selection to one row.
            if (_Network.Name != network.Name)
                _Network.IsBinding = false;
            _Network = network;
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<Model.Network> list = this.dg_networks.ItemsSource as List<Model.Network>;
            if (list == null) return;
            // If several rows are still marked, the first one in list order is used.
            var network = list.Where(s=>s.IsBinding==true).FirstOrDefault();
            if (network == null)
            {
                MsgBox.Show(3, "请绑定网卡!");
                return;
            }
            // Adapters are compared by IP, so choosing a different adapter with the same IP only
            // reassigns the global entry.
            if(Common.Globel._Network == null || Common.Globel._Network.IP != network.IP)
            {
                if (Common.Globel._Network != null)
                    Common.Globel._Network.IsBinding = false;
                // AutoNetwork receives the chosen adapter; a null result means the UDP setup
                // failed and error holds the reason. The window closes in either case.
                var result = Common.Globel.AutoNetwork(network, out string error );
                if(result == null)
                {
                    MsgBox.Show(1, "UDP连接失败:"+error);
                }
            }
            else
                Common.Globel._Network = network;
     
            this.Close();
        }

        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
