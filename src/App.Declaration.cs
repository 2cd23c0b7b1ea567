using deviceNameCfg.Common;
using System.Windows;

namespace deviceNameCfg
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
    }
}
