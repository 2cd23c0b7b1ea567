/*
 * Enforces a single running instance, then finds the usable network adapters and binds the first
 * one before showing the login window. Adapters that are up and not loopback each become a
 * Model.Network carrying name, MAC and first IPv4 address. The list goes into
 * Common.Globel._Networks, and the first entry becomes Common.Globel._Network. Configuration and
 * program logs are loaded into Common.Globel only after an adapter has been found, and login is
 * shown last.
 */
using System;
using System.Collections.Generic;

namespace deviceNameCfg
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Stored in a field so the named mutex stays referenced while the application runs.
        /// </summary>
        private System.Threading.Mutex mutex;
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            bool bAppstart;
            // The out flag is true only when this call created the mutex, so a second copy of the
            // program gets false.
            mutex = new System.Threading.Mutex(true, "deviceNameCfg", out bAppstart);
            if (!bAppstart)
            {
                System.Windows.MessageBox.Show("程序已经运行，请不要多次打开!");
                // Returning right after Shutdown keeps the adapter scan and login from running in
                // the duplicate instance.
                System.Windows.Application.Current.Shutdown();
                return;
            }
            List<Model.Network> _networks = new List<Model.Network>();
            var netWorkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces(); //获取通信接口信息集合
            foreach (var networkInterface in netWorkInterfaces)
            {
                var status = networkInterface.OperationalStatus; //获取接口的当前操作状态,Up 网络连接已启用并且已准备好传输数据包
                if (status == System.Net.NetworkInformation.OperationalStatus.Up
                    && networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback) //确保网络连接已启用并且是非环回适配器
                {
                    Model.Network entity = new Model.Network();
                    entity.Name = networkInterface.Name;
                    // Stores the MAC in the adapter's own ToString form when a physical address is
                    // returned.
                    if(networkInterface.GetPhysicalAddress() != null)
                      entity.Mac = networkInterface.GetPhysicalAddress().ToString();
                    var ipAddrInfo = networkInterface.GetIPProperties(); //获取运行由System.Net.NetworkInformation.NetworkInterface类描述的网络接口信息
                    System.Net.NetworkInformation.UnicastIPAddressInformationCollection ipAddrCollection = ipAddrInfo.UnicastAddresses;
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ipAddr in ipAddrCollection)
                    {
                        // The first unicast IPv4 address wins and the loop stops, so an adapter
                        // with several addresses keeps only one; an adapter with none is still
                        // added with IP unset.
                        if ((ipAddr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                             && (!ipAddr.Address.IsIPv6LinkLocal))
                        {
                            entity.IP = ipAddr.Address.ToString();
                            break;
                        }
                    }
                    _networks.Add(entity);
                }
            }
            Common.Globel._Networks = _networks;
            if (Common.Globel._Networks != null && Common.Globel._Networks.Count > 0)
            {
                // The first qualifying adapter is marked as bound by default; NetworkCfg later
                // lets the user pick another.
                Common.Globel._Networks[0].IsBinding = true;
                Common.Globel._Network = Common.Globel._Networks[0];
            }
         
            // Reached with a null binding when no adapter qualified; the error box is shown before
            // the process is ended.
            if (Common.Globel._Network == null)
            {
                MsgBox.Show(3,"获取网卡信息失败!");
                try
                {
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit(0);
                }
                catch { }
            }
            
            Common.Globel.configAttr = Common.FileHelp.GetConfig();
            Common.Globel._PRGLogList = Common.PrgLogHelp.ReadAllPrgLog();
            // Set before the login dialog so later closing of the main window ends the
            // application.
            ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
            Login login = new Login();
            login.ShowDialog();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
