/*
 * Reads and writes the names of devices and their zones on one target unit over UDP. Button and
 * menu handlers check their input and set the shared command state (SendUdp.CfgNo, CmdType,
 * WaitCount). They clear Globel._Arrbuf, queue a key-exchange packet when Globel._CfgDevice.Online
 * is 0, then queue one packet per item through SendUdp.addSendCmd and open the shared Globel.WdPro
 * dialog modally. Replies come back through sListDataRC, which checks them against CmdType,
 * updates the DeviceInfo objects bound to DevList and ZoneList, moves the dialog's progress and
 * calls ResetAttr when a name command completes or a send fails. Names can also be typed inline,
 * generated in bulk from {%N} templates, or moved to and from .xlsx files.
 */
using deviceNameCfg.Common;
using HySkin;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace deviceNameCfg
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : HySkin.HyWindow
    {
        /// <summary>
        /// Command the window is waiting on: 0 when idle, and 1, 2 or 3 for list, read-names and
        /// write-names. sListDataRC only acts on a reply whose CmdType string is "01", "02" or "03"
        /// to match this value, so stale or foreign replies are dropped. It is static and is
        /// written both by UI handlers and by the reply callback.
        /// </summary>
        public static int CmdType = 0;//全局，当前操作类型
        /// <summary>
        /// Number of reply entries that make a name command complete. sListDataRC treats a finished
        /// batch as done only when the count of entries in rcvData.Zones equals this value. It also
        /// uses it as the denominator for percent progress, so every handler sets it before its
        /// packets are queued.
        /// </summary>
        public static int WaitCount = 0;//等待响应的总条数

        public MainWindow()
        {
            InitializeComponent();
            // The window's Tag shows the local network IP. MenuItem_Click sets it again after the
            // network dialog closes, so a changed address appears at once.
            windMain.Tag = Common.Globel._Network.IP;
        }

        //只允许输入数字
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text. Any chunk holding a character outside
            // 0-9 is rejected as a whole, so typing "5" passes and "5a" does not.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        //只允许输入字符+数字
        private void TextBox_PreviewTextInput2(object sender, TextCompositionEventArgs e)
        {
            // Only hexadecimal digits get through: "a" to "f" in either case and 0-9. For example
            // "B" is accepted but "g" or "-" is rejected.
            e.Handled = new Regex("[^0-9abcdefABCDEF]+").IsMatch(e.Text);
        }

        //验证端口为数字时颜色变化
        private void UdpPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            // One handler serves several text boxes and branches on the control's Name. A box with
            // another name, or with no name, keeps its border as it is.
            TextBox tb = sender as TextBox;
            if (tb == null || string.IsNullOrEmpty(tb.Name)) return;
            string sName = tb.Name;
            if(sName == "UdpPort" || sName== "UdpPort2")
            {
                if (string.IsNullOrEmpty(tb.Text))
                {
                    tb.BorderBrush = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    int port;
                    // Same 0–65535 rule that UdpConnect_Click enforces. A red border marks an
                    // empty, non-numeric or out-of-range value, and the grey #D6D7DA brush puts
                    // the normal border back once the value is valid again.
                    if (!int.TryParse(tb.Text, out port) || port < 0 || port > 65535)
                    {
                        tb.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        tb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D6D7DA"));
                    }
                }
            }
            else if(sName == "Maxc")
            {
                //MAC验证
                if (string.IsNullOrEmpty(tb.Text))
                {
                    // Only emptiness is flagged while typing. The exact 12-character length is
                    // checked later in getInfo_Click.
                    tb.BorderBrush = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    tb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D6D7DA"));
                }
            }
            else if (sName == "Pass")
            {
                if (string.IsNullOrEmpty(tb.Text))
                {
                    // Only emptiness is flagged here. The 6-character length is checked in
                    // getInfo_Click.
                    tb.BorderBrush = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    tb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D6D7DA"));
                }
            }
        }

        //UDP连接
        private void UdpConnect_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as the connection state: "UDP连接" means no socket is open
            // and a click connects, and any other caption means a click disconnects.
            string sConnect = UdpConnect.Content.ToString();
            if(sConnect == "UDP连接")
            {
                // Globel.IsInt guards int.Parse so that non-numeric text shows a message instead
                // of throwing. The separate range check then rejects numbers outside 0–65535.
                bool bPort = Globel.IsInt(UdpPort.Text);
                if (!bPort)
                {
                    UdpPort.BorderBrush = new SolidColorBrush(Colors.Red);
                    MsgBox.Show(3, "目的端口请输入0——65535的数字", "");
                    return;
                }
                int nPort = int.Parse(UdpPort.Text);
                if (nPort < 0 || nPort > 65535)
                {
                    UdpPort.BorderBrush = new SolidColorBrush(Colors.Red);
                    MsgBox.Show(3, "目的端口请输入0——65535的数字", "");
                    return;
                }
                // The destination port is stored before the source port is checked, so if the
                // source port then fails, Globel._MPort already holds the new value while _SPort
                // keeps the old one.
                Globel._MPort = nPort;
                //源端口
                bool bPort2 = Globel.IsInt(UdpPort2.Text);
                if (!bPort2)
                {
                    UdpPort2.BorderBrush = new SolidColorBrush(Colors.Red);
                    MsgBox.Show(3, "源端口请输入0——65535的数字", "");
                    return;
                }
                int nPort2 = int.Parse(UdpPort2.Text);
                if (nPort2 < 0 || nPort2 > 65535)
                {
                    UdpPort2.BorderBrush = new SolidColorBrush(Colors.Red);
                    MsgBox.Show(3, "源端口请输入0——65535的数字", "");
                    return;
                }
                Globel._SPort = nPort2;

                string strERRMsg;
                // The socket is opened on the source port. A null client means failure, and the
                // reason comes back through strERRMsg for the message box.
                var client = CallBackUdp.GetUdp(Globel._SPort,out strERRMsg);
                if (client == null)
                {
                    MsgBox.Show(2, "UDP连接失败:" + strERRMsg, "");
                    return;
                }
                // The caption switches to the disconnect text and the background turns red. The
                // next click then takes the else branch.
                UdpConnect.Content = "UDP断开";
                UdpConnect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0033"));
            }
            else
            {
                //断开UDP连接
                CallBackUdp.CloseUdp();
                // The caption and the blue #005ABA background go back to the disconnected look.
                // sListDataRC restores the same look when a send error forces the socket closed.
                UdpConnect.Content = "UDP连接";
                UdpConnect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#005ABA"));
            }
        }

        //获取设备列表
        private void getInfo_Click(object sender, RoutedEventArgs e)
        {
            // Every network command checks CallBackUdp.udp first, because the packets queued below
            // need an open socket.
            if(Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            string sMac = Maxc.Text;
            string sPass = Pass.Text;
            // The MAC must be exactly 12 characters and the password exactly 6. Anything else
            // paints the box red and aborts before any shared state is touched.
            if (string.IsNullOrEmpty(sMac) || sMac.Length != 12)
            {
                Maxc.BorderBrush = new SolidColorBrush(Colors.Red);
                MsgBox.Show(3, "请输入12位MAC地址", "");
                return;
            }
            if (string.IsNullOrEmpty(sPass) || sPass.Length != 6)
            {
                Pass.BorderBrush = new SolidColorBrush(Colors.Red);
                MsgBox.Show(3, "请输入6位配置密码", "");
                return;
            }
           
            // Each query builds a new target device, so the online flag, child count and IP of any
            // earlier target are discarded. The MAC is upper-cased because sListDataRC compares
            // reply MACs to this string with plain equality, where case matters.
            Globel._CfgDevice = new Model.DeviceInfo();
            Globel._CfgDevice.Mac = sMac.ToUpper();
            Globel._CfgDevice.Password = sPass;

            //发送之前清空上次保留的配置信息
            SendUdp.Device = new Model.DeviceInfo();
            // CfgNo tells the send side which kind of operation follows. SendUdp.Device is
            // replaced with an empty object so that reply entries from an earlier operation don't
            // mix in.
            SendUdp.CfgNo = 1;//发送配置1：获取设备列表
            // Reply bytes left over from the previous command are discarded before new packets go
            // out.
            Globel._Arrbuf.Clear();
            // With CmdType 1, only "01" replies are accepted, which is the device list.
            CmdType = 1;
            // If the target is not marked online, a key-exchange packet is queued ahead of the
            // real command. The queue keeps this order, and sListDataRC sets Online to 1 once any
            // reply from this MAC arrives.
            if(Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, sPass);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }
            //发送数据
            byte[] bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, sPass, 0, 0, 0);
            // The list query is GetDevAndZoneNum with mode 0 and zero device and zone numbers.
            // Modes 2 and 3 elsewhere ask for one device name or one zone name.
            Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac };
            SendUdp.addSendCmd(objCmd);

            // Both grids are unbound so that stale rows are not shown while the new list loads.
            // sListDataRC binds DevList again when the list completes.
            DevList.ItemsSource = null;
            ZoneList.ItemsSource = null;
            // One progress dialog is shared by every command and created on first use. ShowDialog
            // blocks this handler until the dialog is closed, while sListDataRC updates it as
            // replies arrive.
            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.SetType(1);
            Globel.WdPro.ShowDialog();
        }

        //打开网络配置界面
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            NetworkCfg cfgNetWork = new NetworkCfg();
            cfgNetWork.ShowDialog();
            // The network dialog is modal, so this line runs after it closes and picks up any IP
            // the dialog changed.
            windMain.Tag = Common.Globel._Network.IP;
        }

        //打开配置按钮菜单
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The placement target, placement and offset make the pop-up menu hang directly below
            // the "more options" button.
            menu.PlacementTarget = moreOptBnt;
            menu.IsOpen = true;
            menu.Placement = PlacementMode.Bottom;
            menu.HorizontalOffset = 0;
        }

        //读取配置日志
        private void MenuItem_Click_GetCfgLogs(object sender, RoutedEventArgs e)
        {
            MorOpt.CfgLogs CfgLog = new MorOpt.CfgLogs();
            CfgLog.ShowDialog();
        }

        //设置登录密码
        private void MenuItem_Click_SetLoginUser(object sender, RoutedEventArgs e)
        {
            MorOpt.UserPz userPz = new MorOpt.UserPz();
            userPz.ShowDialog();
        }

        //打开其他属性配置
        private void MenuItem_Click_MortOpt(object sender, RoutedEventArgs e)
        {
            MorOpt.OtherPz otherPz = new MorOpt.OtherPz();
            otherPz.ShowDialog();
        }

        /// <summary>
        /// The logger is initialised before the send thread starts, so early send activity can
        /// already log.
        /// </summary>
        private void HyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化日志记录器
            LogHelper.Init();

            SendUdp.InitThread();
            // sListDataRC is attached to two sources, SendUdp and a HanldData instance, so replies
            // from either path reach the same handler.
            SendUdp.RcList += sListDataRC;

            HanldData hd = new HanldData();
            hd.RcList += sListDataRC;
        }
        /// <summary>
        /// Despite its name, this handler takes CancelEventArgs and can veto closing. Answering no
        /// sets Cancel and keeps the window open.
        /// </summary>
        private void HyWindow_Closed(object sender, CancelEventArgs e)
        {
            if (MsgBox.Show("确定关闭吗？", MsgYesOrNo.Yes))
            {
                // Exit is set first, which makes sListDataRC return at once for late replies. Then
                // the send thread and log task stop, the configuration log is written to disk, and
                // the process ends after a 50 ms pause.
                Globel.Exit = true;
                SendUdp.CloseThread();
                LogHelper.CloseTask();
                PrgLogHelp.WritePrgLog(Globel._PRGLogList);
                Thread.Sleep(50);
                Environment.Exit(0);
            }
            else
            {
                e.Cancel = true;
            }
        }

        

        //设备列表全选与反选
        private void LstcheckAll_PZ_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the header box sets Check on every row currently in DevList. Rows that are
            // not DeviceInfo objects are skipped.
            for (int i = 0; i < DevList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = DevList.Items[i] as Model.DeviceInfo;
                if (objDev != null) objDev.Check = true;
            }
        }

        private void LstcheckAll_PZ_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < DevList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = DevList.Items[i] as Model.DeviceInfo;
                if (objDev != null) objDev.Check = false;
            }
        }

        /// <summary>
        /// Inverts each row's Check flag on its own, so with three rows checked as true, false,
        /// true the result is false, true, false.
        /// </summary>
        private void Button_PZ_FCheck(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < DevList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = DevList.Items[i] as Model.DeviceInfo;
                if (objDev != null)
                {
                    if (objDev.Check)
                        objDev.Check = false;
                    else
                        objDev.Check = true;
                }
            }
        }

        //防区全选与反选
        private void LstcheckAll_FQ_Checked(object sender, RoutedEventArgs e)
        {
            // Same select-all logic as the device list, applied to ZoneList rows.
            for (int i = 0; i < ZoneList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = ZoneList.Items[i] as Model.DeviceInfo;
                if (objDev != null) objDev.Check = true;
            }
        }

        private void LstcheckAll_FQ_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ZoneList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = ZoneList.Items[i] as Model.DeviceInfo;
                if (objDev != null) objDev.Check = false;
            }
        }

        /// <summary>
        /// Inverts the Check flag of every zone row in turn.
        /// </summary>
        private void Button_FQ_FCheck(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ZoneList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = ZoneList.Items[i] as Model.DeviceInfo;
                if (objDev != null)
                {
                    if (objDev.Check)
                        objDev.Check = false;
                    else
                        objDev.Check = true;
                }
            }
        }

        //设备列表排序
        private void DevList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Only text columns are sorted here. Other column kinds fall through to the grid's
            // default sort and still reach the list snapshot at the end.
            DataGridTextColumn tc = e.Column as DataGridTextColumn;
            if (tc != null && tc.Header != null)
            {
                // The grid's own sort runs after this handler and turns an ascending column
                // descending: this sort takes the same direction.
                ListSortDirection direction = tc.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                //获取排序成员路径
                string strSortMemberPath = tc.SortMemberPath;
                if (string.IsNullOrEmpty(strSortMemberPath))
                {
                    // With no SortMemberPath, the property name is taken from the column's binding
                    // path, for example "DevNo". An empty path means no sort is applied.
                    Binding binding = tc.Binding as Binding;
                    string name = binding.Path.Path;
                    if (!string.IsNullOrEmpty(name))
                    {
                        DevListSort(name, direction);
                    }
                }
                else
                {
                    DevListSort(strSortMemberPath, direction);
                }
            }
            // The rows' current display order is copied into a new Globel.DeviceCfgList. Export
            // and the batch name loops therefore follow the order the user sorted into.
            List<Model.DeviceInfo> list = DevList.Items.Cast<object>().Select(x => x as Model.DeviceInfo).ToList();
            Common.Globel.DeviceCfgList = new ObservableCollection<Model.DeviceInfo>(list);
        }

        private void DevListSort(string ColumnName, ListSortDirection direction)
        {
            // Sorting goes through the default collection view of ItemsSource, not the source
            // list. A null view, such as when nothing is bound yet, leaves everything unchanged.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(DevList.ItemsSource);

            if (dataView == null) return;
            // Clearing first means only one sort key is active, so clicking a second column
            // replaces the first sort instead of adding to it.
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription(ColumnName, direction));
            dataView.Refresh();
            // The grid's own sort arrow is set to the chosen direction on the column at display
            // index 0.
            DevList.ColumnFromDisplayIndex(0).SortDirection = direction;
        }

        //防区列表排序
        private void ZoneList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridTextColumn tc = e.Column as DataGridTextColumn;
            if (tc != null && tc.Header != null)
            {
                //获取排序成员路径
                string strSortMemberPath = tc.SortMemberPath;
                if (string.IsNullOrEmpty(strSortMemberPath))
                {
                    Binding binding = tc.Binding as Binding;
                    string name = binding.Path.Path;
                    if (!string.IsNullOrEmpty(name))
                    {
                        // The zone list is always sorted ascending by the clicked column, and
                        // clicking the same column again does not reverse the order here.
                        ZoneListSort(name, ListSortDirection.Ascending);
                    }
                }
                else
                {
                    ZoneListSort(strSortMemberPath, ListSortDirection.Ascending);
                }
            }
        }

        private void ZoneListSort(string ColumnName, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(ZoneList.ItemsSource);
            if (dataView == null) return;
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription(ColumnName, direction));
            dataView.Refresh();
            // The arrow on the first displayed column is set to the direction just applied.
            ZoneList.ColumnFromDisplayIndex(0).SortDirection = direction;
        }

        //批量配置有规则的设备列表名称
        private void DevList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This handler only acts when the double-click lands inside a data row. It walks up
            // the visual tree from the hit element to a DataGridRow, so double-clicks on headers
            // or blank space do nothing.
            DataGrid _dataGrid = sender as DataGrid;
            if (_dataGrid == null) return;
            var pt = e.GetPosition(_dataGrid);
            var visual = _dataGrid.InputHitTest(pt);
            DependencyObject dependency = visual as DependencyObject;
            while (dependency != null)
            {
                if (dependency is DataGridRow)
                {
                    break;
                }
                dependency = VisualTreeHelper.GetParent(dependency);
            }
            if (dependency != null)
            {
                DataGridRow row = dependency as DataGridRow;
                if (row != null)
                {
                    // The batch dialog is seeded with the selected device's current name, and
                    // renaming starts from the selected row.
                    if(DevList.SelectedItem == null)
                    {
                        MsgBox.Show(3, "请先选中一个设备", "");
                        return;
                    }
                    Model.DeviceInfo objDev = DevList.SelectedItem as Model.DeviceInfo;
                    MorOpt.BatchPzDevName batchPzDev = new MorOpt.BatchPzDevName(objDev.DevName);
                    if (batchPzDev.ShowDialog() == true)
                    {
                        int n1num = -1;
                        int n2num=-1;
                        string strNewName = "";
                        // Name templates use {%N} tokens. The first token's number starts the
                        // running count, and a second token's number starts a second, independent
                        // count. For "Room{%1}-{%10}" with count 3, the three rows become
                        // Room1-10, Room2-11 and Room3-12.
                        Regex r = new Regex(@"\{%(\d+)\}");
                        MatchCollection mc = r.Matches(batchPzDev._DeviceName);
                        if (mc!=null && mc.Count > 0)
                        {
                            n1num = int.Parse(mc[0].Groups[1].Value);
                            if (mc.Count >=2) n2num = int.Parse(mc[1].Groups[1].Value);
                        }
                        int n3num = 0;
                        int nChanges = 0;
                        // Rows from the selected index down to the end are visited in current
                        // display order. The loop stops once the requested count is used up.
                        for (int i1= DevList.SelectedIndex;i1<DevList.Items.Count;i1++)
                        {
                            // The count is decremented on every visited row, including rows
                            // skipped below for length, so a name that is too long still uses up
                            // one of the requested rows.
                            if (batchPzDev._Number-- > 0)
                            {
                                if (mc != null && mc.Count > 0)
                                {
                                    StringBuilder sbName1 = new StringBuilder(batchPzDev._DeviceName);
                                    // The first token is replaced only at its matched position,
                                    // which the matched index and length of mc[0] pin down. The
                                    // new digits can differ in length from the token without
                                    // disturbing a later token's match.
                                    sbName1.Replace(mc[0].Value, (n1num + n3num).ToString(), mc[0].Index, mc[0].Value.Length);
                                    if (mc.Count >= 2)
                                    {
                                        // The second token is replaced wherever its text occurs.
                                        // Tokens after the second are left in the name as typed.
                                        sbName1.Replace(mc[1].Value, (n2num + n3num).ToString());
                                    }
                                    strNewName = sbName1.ToString();
                                    // The offset rises once per generated name and before the
                                    // length check, so the numbering keeps step with the rows even
                                    // when one name is skipped.
                                    n3num++;
                                }
                                else strNewName = batchPzDev._DeviceName;
                                //验证规则命名长度
                                if (Common.Globel.GetByteNum(strNewName) > Common.Globel.NameMaxLen)
                                {
                                    // A name longer than Globel.NameMaxLen bytes, as measured by
                                    // Globel.GetByteNum, is not written. That row keeps its old
                                    // name and is not counted.
                                    continue;
                                }
                                Model.DeviceInfo objDev1 = DevList.Items[i1] as Model.DeviceInfo;

                                // The count includes rows whose name was already equal to the new
                                // one. Only an actual change resets ColorValue to 0.
                                nChanges++;
                                if (objDev1.DevName != strNewName)
                                {
                                    objDev1.DevName = strNewName;
                                    objDev1.ColorValue = 0;
                                }
                            }
                            else
                                break;
                        }
                        // No message appears when every generated name was too long or the count
                        // was zero.
                        if(nChanges>0)
                        {
                            MsgBox.Show(1, $"设置名称成功设备个数：{nChanges }", "");
                        }
                    }
                }

            }
        }

        //批量设置防区名称
        private void ZoneList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same row hit test and template renaming as DevList_MouseDoubleClick, applied to the
            // zone list. Names come from BatchPzZoneName's _ZoneName, and the loop starts at
            // ZoneList's selected row.
            DataGrid _dataGrid = sender as DataGrid;
            if (_dataGrid == null) return;
            var pt = e.GetPosition(_dataGrid);
            var visual = _dataGrid.InputHitTest(pt);
            DependencyObject dependency = visual as DependencyObject;
            while (dependency != null)
            {
                if (dependency is DataGridRow)
                {
                    break;
                }
                dependency = VisualTreeHelper.GetParent(dependency);
            }
            if (dependency != null)
            {
                DataGridRow row = dependency as DataGridRow;
                if (row != null)
                {
                    if (ZoneList.SelectedItem == null)
                    {
                        MsgBox.Show(3, "请先选中一个防区", "");
                        return;
                    }
                    Model.DeviceInfo objDev = ZoneList.SelectedItem as Model.DeviceInfo;
                    MorOpt.BatchPzZoneName batchPzDev = new MorOpt.BatchPzZoneName(objDev.DevName);
                    if (batchPzDev.ShowDialog() == true)
                    {
                        int n1num = -1;
                        int n2num = -1;
                        string strNewName = "";
                        // Same {%N} handling as the device list: the first token's number seeds
                        // the main count and an optional second token's number seeds a second
                        // count.
                        Regex r = new Regex(@"\{%(\d+)\}");
                        MatchCollection mc = r.Matches(batchPzDev._ZoneName);
                        if (mc != null && mc.Count > 0)
                        {
                            n1num = int.Parse(mc[0].Groups[1].Value);
                            if (mc.Count >= 2) n2num = int.Parse(mc[1].Groups[1].Value);
                        }
                        int n3num = 0;
                        int nChanges = 0;
                        for (int i1 = ZoneList.SelectedIndex; i1 < ZoneList.Items.Count; i1++)
                        {
                            if (batchPzDev._Number-- > 0)
                            {
                                if (mc != null && mc.Count > 0)
                                {
                                    StringBuilder sbName1 = new StringBuilder(batchPzDev._ZoneName);
                                    sbName1.Replace(mc[0].Value, (n1num + n3num).ToString(), mc[0].Index, mc[0].Value.Length);
                                    if (mc.Count >= 2)
                                    {
                                        sbName1.Replace(mc[1].Value, (n2num + n3num).ToString());
                                    }
                                    strNewName = sbName1.ToString();
                                    n3num++;
                                }
                                else strNewName = batchPzDev._ZoneName;
                                //验证规则命名长度
                                if (Common.Globel.GetByteNum(strNewName) > Common.Globel.NameMaxLen)
                                {
                                    // Over-length zone names are skipped the same way, after the
                                    // count and offset have already advanced.
                                    continue;
                                }
                                Model.DeviceInfo objDev1 = ZoneList.Items[i1] as Model.DeviceInfo;

                                nChanges++;
                                if (objDev1.DevName != strNewName)
                                {
                                    objDev1.DevName = strNewName;
                                    objDev1.ColorValue = 0;
                                }
                            }
                            else
                                break;
                        }
                        if (nChanges > 0)
                        {
                            MsgBox.Show(1, $"设置名称成功设备个数：{nChanges }", "");
                        }
                    }
                }

            }
        }

        //输入设备列表名称时
        private void DevList_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on each keystroke in a name cell. The cell's DataContext is the row's
            // DeviceInfo, which receives the trimmed text.
            TextBox textBox = sender as TextBox;
            if (textBox == null) return;
            Model.DeviceInfo objDev = textBox.DataContext as Model.DeviceInfo;
            if (objDev == null) return;
            string strNewName = textBox.Text.Trim();
            // Nothing is stored or marked when the trimmed text already equals the stored name, so
            // adding only leading or trailing spaces changes no state.
            if (strNewName == objDev.DevName) return;
            //验证命名长度
            int num = Common.Globel.GetByteNum(strNewName);
            // Length is counted in bytes by Globel.GetByteNum, not in characters, and compared
            // with Globel.NameMaxLen.
            if (Common.Globel.NameMaxLen < num)
            {
                // When over the limit, the last character of the box is removed through
                // ThreadHelp.SetUiControl. That change raises TextChanged again, so characters
                // keep being removed until the byte count fits.
                ThreadHelp.SetUiControl(() =>
                {
                    int selectionStart = textBox.SelectionStart;
                    int lastIndex = textBox.Text.Length - 1;
                    textBox.Text = textBox.Text.Substring(0, lastIndex);
                    // The caret is clamped to the shortened text. With 10 characters and the caret
                    // at 10, lastIndex is 9, the text drops to 9 characters and the caret goes to
                    // 9.
                    textBox.SelectionStart = selectionStart <= lastIndex ? selectionStart : lastIndex;
                });
            }
            // The name is stored even when it is over the limit. The later TextChanged caused by
            // the trim overwrites it with the shortened text.
            objDev.DevName = strNewName;
            // ColorValue 4 marks a name edited by hand. Values written elsewhere are 0 after a
            // name is read or regenerated and 1 after a successful write.
            objDev.ColorValue = 4;
        }

        //输入防区列表名称时
        private void ZoneList_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Zone-cell version of DevList_TextBox_TextChanged, with the same trimming, byte limit
            // and marking.
            TextBox textBox = sender as TextBox;
            if (textBox == null) return;
            Model.DeviceInfo objDev = textBox.DataContext as Model.DeviceInfo;
            if (objDev == null) return;
            string strNewName = textBox.Text.Trim();
            if (strNewName == objDev.DevName) return;
            //验证命名长度
            int num = Common.Globel.GetByteNum(strNewName);
            // The same byte-length limit as device names applies, with one trailing character
            // removed per pass.
            if (Common.Globel.NameMaxLen < num)
            {
                ThreadHelp.SetUiControl(() =>
                {
                    int selectionStart = textBox.SelectionStart;
                    int lastIndex = textBox.Text.Length - 1;
                    textBox.Text = textBox.Text.Substring(0, lastIndex);
                    textBox.SelectionStart = selectionStart <= lastIndex ? selectionStart : lastIndex;
                });
            }
            objDev.DevName = strNewName;
            objDev.ColorValue = 4;
        }

        //选中了设备列表行时
        private void pz_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a device does nothing while no UDP socket is open.
            if (Common.CallBackUdp.udp == null) return;
            Model.DeviceInfo objDev = DevList.SelectedItem as Model.DeviceInfo;
            if (objDev == null) return;
            // The zone grid is unbound now and rebound 100 ms later by SetZoneList.
            ZoneList.ItemsSource = null;
            SetZoneList(objDev.Zones);
            ZoneGroup.Header = "设备编号：" + objDev.DevNo.ToString() + ",防区列表--总数：" + objDev.Zones.Count.ToString();
            // A null name on the first zone is taken to mean the zone names of this device were
            // never fetched, so one name request is queued per zone. Zones already named are not
            // requested again.
            if (objDev.Zones != null && objDev.Zones.Count > 0 && objDev.Zones[0].DevName == null)
            {
                //获取防区名称
                SendUdp.Device = new Model.DeviceInfo();
                Globel._Arrbuf.Clear();
                // One reply entry is expected per zone, and that count is what sListDataRC
                // compares against.
                WaitCount = objDev.Zones.Count;
                SendUdp.CfgNo = 2;
                CmdType = 2;
                if (Globel._CfgDevice.Online == 0)
                {
                    //首先建立密钥连接
                    byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                    Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                    SendUdp.addSendCmd(objFKData);
                }

                foreach (var item in objDev.Zones)
                {
                    // Mode 3 asks for one zone's name, addressed by the parent device number and
                    // the zone number. BackNum 1 goes with each single-entry request.
                    byte[] bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, 3, objDev.DevNo, item.ZoneNo);
                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                    SendUdp.addSendCmd(objCmd);
                }
                if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
                Globel.WdPro.ChangeText("正在获取防区名称，请等待...", 0, false);
                Globel.WdPro.ShowDialog();
            }
        }

        /// <summary>
        /// async void with a 100 ms delay: the method returns at once and the grid is bound after
        /// the delay on the UI context.
        /// </summary>
        private async void SetZoneList(List<Model.DeviceInfo> list)
        {
            await Task.Delay(100);
            ZoneList.ItemsSource = list;
        }

        //设备列表：刷新选中名称
        private void MenuItem_PZ_FrashName(object sender, RoutedEventArgs e)
        {
            if(Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", ""); 
                return;
            }
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;
            // The context menu item inherits the clicked row's DeviceInfo as its DataContext. That
            // is how the handler knows which device was right-clicked.
            Model.DeviceInfo objDev = mi.DataContext as Model.DeviceInfo;
            if (objDev == null) return;
            //获取
            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            SendUdp.CfgNo = 2;
            CmdType = 2;
            List<Model.DeviceInfo> lDev = new List<Model.DeviceInfo>();
            // DevType is written here, 0 for the device and 1 for each zone, because the loop
            // below picks the request mode from it.
            objDev.DevType = 0;
            lDev.Add(objDev);
            WaitCount = 1;
            // When configAttr.IsFreshZone is set, every zone of the device is also refreshed. A
            // device with 4 zones then expects 5 reply entries.
            if(Globel.configAttr.IsFreshZone)
            {
                WaitCount = 1 + objDev.Zones.Count;
                //批量获取防区名称
                foreach (var item in objDev.Zones)
                {
                    item.DevType = 1;
                    lDev.Add(item);
                }
            }
            
            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }

            foreach (var item in lDev)
            {
                byte[] bCmd;
                // Device entries use mode 2 with zone 0. Zone entries use mode 3 with the parent
                // objDev's number and their own zone number.
                if (item.DevType == 0)
                    bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, 2, objDev.DevNo, 0);
                else
                    bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, 3, objDev.DevNo, item.ZoneNo);
                Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                SendUdp.addSendCmd(objCmd);
            }

            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            // This ChangeText call passes the expected total, WaitCount, with 0 received, so the
            // dialog can show a count.
            Globel.WdPro.ChangeText("正在刷新设备名称，请等待...", 0, WaitCount, 0);
            Globel.WdPro.ShowDialog();
        }

        //设备列表：批量刷新名称
        private void MenuItem_PZ_BatchFrashName(object sender, RoutedEventArgs e)
        {
            if (Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            // Batch actions need a device list fetched first, because names are matched back to
            // Globel.DeviceCfgList by device number.
            if (Common.Globel.DeviceCfgList == null || Common.Globel.DeviceCfgList.Count <= 0)
            {
                MsgBox.Show(3, "无设备数据，请先获取设备数据", ""); return;
            }
            List<Model.DeviceInfo> lDev = new List<Model.DeviceInfo>();
            for (int i = 0; i < DevList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = DevList.Items[i] as Model.DeviceInfo;
                // Only checked devices are taken, in display order. With IsFreshZone, each
                // device's zones follow right after it in the request list.
                if (objDev != null && objDev.Check)
                {
                    lDev.Add(objDev);
                    if(Globel.configAttr.IsFreshZone)
                    {
                        lDev.AddRange(objDev.Zones);
                    }
                }
            }
            if (lDev.Count == 0)
            {
                MsgBox.Show(3, "请先勾选要刷新名称的设备", ""); return;
            }
            //批量获取
            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            SendUdp.CfgNo = 2;
            CmdType = 2;
            // Every device and every added zone is one expected reply entry.
            WaitCount = lDev.Count;
            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }
            foreach (var item in lDev)
            {
                // The mode comes from the DevType already stored on each entry: 0 gives mode 2
                // (device name) and any other value gives mode 3 (zone name).
                byte[] bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, item.DevType == 0 ? (byte)2 : (byte)3, item.DevNo, item.ZoneNo);
                Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                SendUdp.addSendCmd(objCmd);
            }

            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.ChangeText("正在刷新设备名称，请等待...", 0, WaitCount, 0);
            Globel.WdPro.ShowDialog();
        }

        //设备列表：配置选中名称
        private void MenuItem_PZ_ConfigName(object sender, RoutedEventArgs e)
        {
            if (Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;
            Model.DeviceInfo objDev = mi.DataContext as Model.DeviceInfo;
            if (objDev == null) return;
            // An empty name is refused because a blank name would be written to the unit.
            if (string.IsNullOrEmpty(objDev.DevName))
            {
                MsgBox.Show(3, "设备名称不能为空", ""); return;
            }
            //获取
            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            // CfgNo and CmdType 3 mean only "03" replies, which are write confirmations, are
            // accepted.
            SendUdp.CfgNo = 3;
            CmdType = 3;
            WaitCount = 1;

            List<Model.DeviceInfo> lDev = new List<Model.DeviceInfo>();
            lDev.Add(objDev);
            // With configAttr.IsCfgZone, zones that have a non-empty name are written together
            // with the device, and each one adds one expected confirmation.
            if (Globel.configAttr.IsCfgZone)
            {
                //批量获取防区名称
                foreach (var item in objDev.Zones)
                {
                    if (!string.IsNullOrEmpty(item.DevName))
                    {
                        lDev.Add(item);
                        WaitCount++;
                    }
                }
            }

            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }
            for (int i = 0; i < lDev.Count; i++)
            {
                Model.DeviceInfo item = lDev[i];

                byte bIsExistNext;
                // The flag is 2 for the last packet of the batch and 1 for every earlier packet. A
                // single-item batch therefore sends only flag 2.
                if (i == lDev.Count - 1) bIsExistNext = 2;//是最后一条
                else if (i == 0) bIsExistNext = 1;//是第一条
                else
                    bIsExistNext = 1;

                byte[] bCmd;
                if (item.DevType == 0)
                {
                    // Argument 0 after the flag marks a device-name write with zone 0. The zone
                    // branch passes 1 and the zone number.
                    bCmd = GetData.SetDevAndZoneName(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, item.DevName, bIsExistNext, 0, item.DevNo, 0);
                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                    SendUdp.addSendCmd(objCmd);
                }
                else
                {
                    bCmd = GetData.SetDevAndZoneName(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, item.DevName, bIsExistNext, 1, item.DevNo, item.ZoneNo);
                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                    SendUdp.addSendCmd(objCmd);
                }
                
            }
            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.ChangeText("正在配置设备名称，请等待...", 0, WaitCount, 0);
            Globel.WdPro.ShowDialog();
        }

        //设备列表：批量配置名称
        private void MenuItem_PZ_BatchConfigName(object sender, RoutedEventArgs e)
        {
            if (Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            // Batch write needs a fetched list and at least one checked device with a non-empty
            // name.
            if (Common.Globel.DeviceCfgList == null || Common.Globel.DeviceCfgList.Count <= 0)
            {
                MsgBox.Show(3, "无设备数据，请先获取设备数据", ""); return;
            }
            List<Model.DeviceInfo> lDev = new List<Model.DeviceInfo>();
            for (int i = 0; i < DevList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = DevList.Items[i] as Model.DeviceInfo;
                // Checked devices with empty names are left out, along with their zones.
                if (objDev != null && objDev.Check && !string.IsNullOrEmpty(objDev.DevName))
                {
                    lDev.Add(objDev);
                    if (Globel.configAttr.IsCfgZone)
                    {
                        foreach(var item in objDev.Zones)
                        {
                            if(!string.IsNullOrEmpty(item.DevName))
                            {
                                lDev.Add(item);
                            }
                        }
                    }
                }
            }
            if (lDev.Count == 0)
            {
                MsgBox.Show(3, "请先勾选要配置名称的设备，且名称不能为空", ""); return;
            }

            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            //批量配置名称
            SendUdp.CfgNo = 3;
            CmdType = 3;
            // One confirmation is expected per queued write, device or zone.
            WaitCount = lDev.Count;
            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }
            for (int i = 0; i < lDev.Count; i++)
            {
                Model.DeviceInfo item = lDev[i];
                
                byte bIsExistNext;
                // Same rule as MenuItem_PZ_ConfigName: only the final packet of the batch carries
                // flag 2.
                if (i == lDev.Count - 1) bIsExistNext = 2;//是最后一条
                else if (i == 0) bIsExistNext = 1;//是第一条
                else
                    bIsExistNext = 1;

                byte[] bCmd;
                if (item.DevType == 0)
                {
                    bCmd = GetData.SetDevAndZoneName(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, item.DevName, bIsExistNext, 0, item.DevNo, 0);
                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                    SendUdp.addSendCmd(objCmd);
                }
                else
                {
                    bCmd = GetData.SetDevAndZoneName(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, item.DevName, bIsExistNext, 1, item.DevNo, item.ZoneNo);
                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                    SendUdp.addSendCmd(objCmd);
                }
            }
            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.ChangeText("正在配置设备名称，请等待...", 0, WaitCount, 0);
            Globel.WdPro.ShowDialog();
        }

        //防区列表：刷新选中名称
        private void MenuItem_FQ_FrashName(object sender, RoutedEventArgs e)
        {
            if (Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;
            Model.DeviceInfo objDev = mi.DataContext as Model.DeviceInfo;
            if (objDev == null) return;
            //获取
            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            SendUdp.CfgNo = 2;
            WaitCount = 1;
            CmdType = 2;
            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }
            {
                // A single zone-name request, addressed by the zone row's own device and zone
                // numbers. BackNum takes WaitCount, which is 1 here.
                byte[] bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, 3, objDev.DevNo, objDev.ZoneNo);
                Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = WaitCount };
                SendUdp.addSendCmd(objCmd);
            }
            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.ChangeText("正在刷新防区名称，请等待...", 0, WaitCount,0);
            Globel.WdPro.ShowDialog();
        }

        //防区列表：批量刷新名称
        private void MenuItem_FQ_BatchFrashName(object sender, RoutedEventArgs e)
        {
            if (Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            // Zone batch actions refuse to run until a device row is selected, even though the
            // packets are addressed from each zone's own numbers.
            Model.DeviceInfo objPDev = DevList.SelectedItem as Model.DeviceInfo;
            if (objPDev == null)
            {
                MsgBox.Show(3, "请先选中设备", ""); return;
            }
            List<Model.DeviceInfo> lDev = new List<Model.DeviceInfo>();
            for (int i = 0; i < ZoneList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = ZoneList.Items[i] as Model.DeviceInfo;
                if (objDev != null && objDev.Check)
                {
                    lDev.Add(objDev);
                }
            }
            if (lDev.Count == 0)
            {
                MsgBox.Show(3, "请先勾选要刷新名称的防区", ""); return;
            }
            //批量获取
            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            SendUdp.CfgNo = 2;
            CmdType = 2;
            // One expected reply entry per checked zone.
            WaitCount = lDev.Count;
            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }

            foreach (var item in lDev)
            {
                byte[] bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, 3, item.DevNo, item.ZoneNo);
                Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                SendUdp.addSendCmd(objCmd);
            }
            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.ChangeText("正在刷新防区名称，请等待...", 0, WaitCount, 0);
            Globel.WdPro.ShowDialog();
        }

        //防区列表：配置选中名称
        private void MenuItem_FQ_ConfigName(object sender, RoutedEventArgs e)
        {
            if (Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;
            Model.DeviceInfo objDev = mi.DataContext as Model.DeviceInfo;
            if (objDev == null) return;
            // An empty zone name is refused before any state changes.
            if (string.IsNullOrEmpty(objDev.DevName))
            {
                MsgBox.Show(3, "防区名称不能为空", ""); return;
            }
            //获取
            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            SendUdp.CfgNo = 3;
            WaitCount = 1;
            CmdType = 3;
            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }
            {
                // A single zone write is both first and last, so it carries flag 2. Argument 1
                // marks a zone write.
                byte[] bCmd = GetData.SetDevAndZoneName(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, objDev.DevName, 2, 1, objDev.DevNo, objDev.ZoneNo);
                Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = WaitCount };
                SendUdp.addSendCmd(objCmd);
            }
            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.ChangeText("正在配置防区名称，请等待...", 0, WaitCount, 0);
            Globel.WdPro.ShowDialog();
        }

        //防区列表：批量配置名称
        private void MenuItem_FQ_BatchConfigName(object sender, RoutedEventArgs e)
        {
            if (Common.CallBackUdp.udp == null)
            {
                MsgBox.Show(3, "请先连接UDP", "");
                return;
            }
            Model.DeviceInfo objPDev = DevList.SelectedItem as Model.DeviceInfo;
            if (objPDev == null)
            {
                MsgBox.Show(3, "请先选中设备", ""); return;
            }
            List<Model.DeviceInfo> lDev = new List<Model.DeviceInfo>();
            for (int i = 0; i < ZoneList.Items.Count; i++)
            {
                Model.DeviceInfo objDev = ZoneList.Items[i] as Model.DeviceInfo;
                // Checked zones with empty names are left out of the batch.
                if (objDev != null && objDev.Check && !string.IsNullOrEmpty(objDev.DevName))
                {
                    lDev.Add(objDev);
                }
            }
            if (lDev.Count == 0)
            {
                MsgBox.Show(3, "请先勾选要配置名称的防区，且名称不能为空", ""); return;
            }

            SendUdp.Device = new Model.DeviceInfo();
            Globel._Arrbuf.Clear();
            //批量配置名称
            SendUdp.CfgNo = 3;
            CmdType = 3;
            // One expected confirmation per queued zone write.
            WaitCount = lDev.Count;
            if (Globel._CfgDevice.Online == 0)
            {
                //首先建立密钥连接
                byte[] bFk = GetData.GetFK(Globel._CfgDevice.Mac, Globel._CfgDevice.Password);
                Model.SendData objFKData = new Model.SendData { Data = bFk, Mac = Globel._CfgDevice.Mac };
                SendUdp.addSendCmd(objFKData);
            }
            for (int i = 0; i < lDev.Count; i++)
            {
                Model.DeviceInfo item = lDev[i];

                byte bIsExistNext;
                if (i == lDev.Count - 1) bIsExistNext = 2;//是最后一条
                else if (i == 0) bIsExistNext = 1;//是第一条
                else 
                    bIsExistNext = 1;

                byte[] bCmd;
                if (item.DevType == 0)
                {
                    bCmd = GetData.SetDevAndZoneName(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, item.DevName, bIsExistNext, 0, item.DevNo, 0);
                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                    SendUdp.addSendCmd(objCmd);
                }
                else
                {
                    bCmd = GetData.SetDevAndZoneName(Globel._CfgDevice.Mac, Globel._CfgDevice.Password, item.DevName, bIsExistNext, 1, item.DevNo, item.ZoneNo);
                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac, BackNum = 1 };
                    SendUdp.addSendCmd(objCmd);
                }
            }
            if (Globel.WdPro == null) Globel.WdPro = new WdProcess();
            Globel.WdPro.ChangeText("正在刷新防区名称，请等待...", 0, WaitCount, 0);
            Globel.WdPro.ShowDialog();
        }

        //导入表格数据
        private void Dev_inportFile_Click(object sender, RoutedEventArgs e)
        {
            // Import only updates entries already in Globel.DeviceCfgList, so a device list must
            // be fetched first.
            if (Common.Globel.DeviceCfgList == null || Common.Globel.DeviceCfgList.Count <= 0)
            {
                MsgBox.Show(3, "无设备数据，请先获取设备数据", ""); return;
            }
            var fdlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "选择来自的路径",
                Filter = "ALL file(*.xlsx)|*.xlsx"
            };
            bool? result = fdlg.ShowDialog();

            if (result == true)
            {
                if (Common.Globel.WdPro == null) Common.Globel.WdPro = new WdProcess();
                Globel.WdPro.ChangeText("正在导入设备数据，请等待...", 0, false);
                // The Excel read and parse are handed to ThreadHelp.SetUiControl before the modal
                // dialog opens. TableToList then reports progress and the result through the same
                // dialog.
                ThreadHelp.SetUiControl(() =>
                {
                    Thread.Sleep(100);
                    DataTable dt = Common.ExcelHelper.ExcelToTableForXLSX(fdlg.FileName);
                    TableToList(dt);
                });
                Globel.WdPro.ShowDialog();
            }
        }

        //导出表格数据
        private void Dev_exportFile_Click(object sender, RoutedEventArgs e)
        {
            if (Common.Globel.DeviceCfgList == null || Common.Globel.DeviceCfgList.Count <= 0)
            {
                MsgBox.Show(3, "无数据，请先获取设备数据", "");return;
            }
            // The suggested file name is "NAME_" followed by the target MAC.
            var fdlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "ALL file(*.xlsx)|*.xlsx",
                FileName = "NAME_" + Common.Globel._CfgDevice.Mac
            };
            var result = fdlg.ShowDialog();

            if (result == true)
            {
                string filePath = fdlg.FileName;
                if (Common.Globel.WdPro == null) Common.Globel.WdPro = new WdProcess();
                Globel.WdPro.ChangeText("正在导出设备数据，请等待...", 10,false);
                // Progress steps go 10, then 30 after the table is built, then 110 with the result
                // text. Any exception shows the failure text instead of ending the export.
                ThreadHelp.SetUiControl(() =>
                {
                    try
                    {
                        Thread.Sleep(100);
                        // Rows come from the shared DeviceCfgList, so the file follows the last
                        // sorted order of DevList.
                        DataTable dt = ListToTable(Common.Globel.DeviceCfgList);

                        Globel.WdPro.ChangeText("正在导出设备数据，请等待...", 30, false);
                        bool bRt = Common.ExcelHelper.exportLogExcel(dt, filePath);
                        if (bRt) Globel.WdPro.ChangeText("导出完成", 110, false);
                        else Globel.WdPro.ChangeText("导出失败", 110, false);
                    }
                    catch
                    {
                        Common.Globel.WdPro.ChangeText("导出失败", 110, false);
                    }
                });
                Globel.WdPro.ShowDialog();
            }
        }

        //解析表格数据
        public void TableToList(DataTable dt)
        {
            List<Model.DeviceInfo> listDev = new List<Model.DeviceInfo>();
            // A null table counts as a failed read. An empty table reports zero rows imported, and
            // in both cases no names change.
            if (dt==null)
                Common.Globel.WdPro.ChangeText("导入数据失败", 110, false);
            else if(dt.Rows.Count==0)
                Common.Globel.WdPro.ChangeText($"导入成功，共导入数据：0条", 110, false);
            else
            {
                int nDevice = 0, nZone = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    try
                    {
                        // Columns are looked up by the header names 编号, 名称 and 类型. A missing
                        // column or a bad number throws inside the try, and only that row is
                        // skipped.
                        var strNo = dt.Rows[i]["编号"].ToString();
                        var strName = dt.Rows[i]["名称"].ToString();
                        var devType = dt.Rows[i]["类型"].ToString();

                        // Rows typed 设备 are device rows numbered with a plain integer. Every other
                        // type is read as a zone numbered "device.zone".
                        if (devType == "设备")
                        {
                            int devNo = int.Parse(strNo);
                            // Only a device already in the list is renamed, matched by its first
                            // DevNo. Unknown numbers are ignored and not counted.
                            Model.DeviceInfo objDev = Common.Globel.DeviceCfgList.Where(s => s.DevNo == devNo).FirstOrDefault();
                            if (objDev != null)
                            {
                                objDev.DevName = strName;
                                nDevice++;
                            }
                        }
                        else
                        {
                            // For "3.12", dot is 1, so the device number is 3 and the zone number
                            // is 12. A number with no dot gives -1 for dot, and Substring throws,
                            // so the row is skipped.
                            int dot = strNo.IndexOf(".");
                            int devNo = int.Parse(strNo.Substring(0, dot));
                            int zoneNo = int.Parse(strNo.Substring(dot + 1));
                            Model.DeviceInfo objDev = Common.Globel.DeviceCfgList.Where(s => s.DevNo == devNo).FirstOrDefault();
                            if (objDev != null && objDev.Zones != null)
                            {
                                Model.DeviceInfo objZone = objDev.Zones.Where(s => s.ZoneNo == zoneNo).FirstOrDefault();
                                if (objZone != null)
                                {
                                    objZone.DevName = strName;
                                    nZone++;
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // A failing row is written to the console and the loop moves on, so one
                        // bad row does not stop the import.
                        Console.WriteLine(ex);
                    }
                    // The 0.99 factor keeps row progress below 100 until the final 110 message. At
                    // row 25 of 50, 25*0.99/50 = 0.495, shown as 49.
                    double progress = (i+1)*0.99 / dt.Rows.Count;
                    int percent = (int)(progress * 100);
                    Common.Globel.WdPro.ChangeText(null, percent, false);
                }

                StringBuilder sbShow = new StringBuilder();
                sbShow.Append("导入设备数据：").Append(nDevice).Append("条，");
                sbShow.Append("防区数据：").Append(nZone).Append("条");
                // The summary counts devices and zones whose names were set. Imported names keep
                // their current ColorValue.
                Common.Globel.WdPro.ChangeText(sbShow.ToString(), 110, false);
            }
        }

        //将设备列表转换为表格
        public static DataTable ListToTable(ObservableCollection<Model.DeviceInfo> list)
        {
            // Column headers match what TableToList looks up, so an exported file can be imported
            // again.
            DataTable dt = new DataTable();
            dt.Columns.Add("名称");
            dt.Columns.Add("编号");
            dt.Columns.Add("类型");

            // A null or empty list gives a table with headers and no rows.
            if (list == null || list.Count == 0) return dt;
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                DataRow dr = dt.NewRow();

                dr["类型"] = item.DevTypeStr;
                dr["名称"] = item.DevName;
                dr["编号"] = item.No;
                dt.Rows.Add(dr);

                // With configAttr.IsOutPutZone, each device's zones are written right after it.
                // Otherwise only device rows are written.
                if (item.Zones != null && item.Zones.Count > 0 && Common.Globel.configAttr.IsOutPutZone)
                {
                    for (int j = 0; j < item.Zones.Count; j++)
                    {
                        var item2 = item.Zones[j];
                        DataRow dr2 = dt.NewRow();

                        dr2["类型"] = item2.DevTypeStr;
                        dr2["名称"] = item2.DevName;
                        dr2["编号"] = item2.No;
                        dt.Rows.Add(dr2);
                    }
                }
            }
            return dt;
        }

        //复位属性
        private void ResetAttr()
        {
            // Clearing CmdType to 0 makes sListDataRC ignore any later list, name or write reply
            // until a new command sets it again. Key-exchange replies are still handled because
            // that branch does not check CmdType.
            SendUdp.Device = null;
            SendUdp.CfgNo = 0;
            CmdType = 0;
        }

        /// <summary>
        /// Reply callback raised by SendUdp and HanldData. A null rcvData with isWC true means the
        /// send failed or timed out. isFk marks a key-exchange reply, and other replies are routed
        /// by CmdType. UI changes go through ThreadHelp.SetUiControl.
        /// </summary>
        private void sListDataRC(Model.DeviceInfo rcvData, bool isWC, bool isFk)
        {
            try
            {
                if (Common.Globel.Exit) return;
                //未收到响应处理
                if (rcvData == null && isWC)
                {
                    // Timeout messages keep the socket open and show the message as final, with
                    // 110 and true. Any other error closes the socket, puts the connect button
                    // back and asks the user to reconnect.
                    ThreadHelp.SetUiControl(() =>
                    {
                        if (SendUdp.SendErrMsg.Contains("超时"))
                        {
                            if (SendUdp.SendErrMsg.EndsWith("等待应答超时"))
                            {
                                // A reply timeout clears Online, so the next command queues a
                                // fresh key exchange first.
                                Common.Globel._CfgDevice.Online = 0;
                            }
                            Common.Globel.WdPro.ChangeText(SendUdp.SendErrMsg, 110,true);
                        }
                        else
                        {
                            Common.Globel.WdPro.ChangeText(SendUdp.SendErrMsg, 110, true);
                            Common.Globel.WdPro.Hide();
                            CallBackUdp.CloseUdp();
                            UdpConnect.Content = "UDP连接";
                            UdpConnect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#005ABA"));
                            MsgBox.Show(2, "UDP出错，发送失败，请重新连接", "");
                        }
                    });
                    // ResetAttr runs here straight away, not inside the UI action above, so
                    // replies arriving later are already ignored.
                    ResetAttr();
                    return;
                }
                // Replies from any MAC other than the current target are ignored.
                if (rcvData == null || rcvData.Mac != Common.Globel._CfgDevice.Mac) return;
                // Any reply from the target marks it online, which stops later commands from
                // queueing another key exchange.
                Common.Globel._CfgDevice.Online = 1;
                if (!string.IsNullOrEmpty(rcvData.IP)) Common.Globel._CfgDevice.IP = rcvData.IP;

                //解析响应数据
                if(isFk)//响应密钥
                {
                    // A finished key exchange shows its message as final and resets the command
                    // state. An unfinished one shows its message with progress 0.
                    if (isWC)
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            Common.Globel.WdPro.ChangeText(rcvData.ErrMsg, 110, false);
                        });
                        ResetAttr();
                    }
                    else
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            Common.Globel.WdPro.ChangeText(rcvData.ErrMsg, 0, false);
                        });
                    }
                    
                }
                else if (CmdType == 1 && rcvData.CmdType== "01")//响应获取设备列表
                {
                    // The device count is saved on the target from every list reply, complete or
                    // partial.
                    Common.Globel._CfgDevice.ChildNum = rcvData.ChildNum;
                    if (isWC)
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            // The complete list is bound to DevList and saved as
                            // Globel.DeviceCfgList.
                            Globel.DeviceCfgList = new ObservableCollection<Model.DeviceInfo>(rcvData.Zones);
                            DevList.ItemsSource = null;
                            DevList.ItemsSource = Globel.DeviceCfgList;
                            DevGroup.Header = Common.Globel._CfgDevice.Mac + ",设备列表--总数："+ rcvData.ChildNum;
                            // An empty list ends the command with the reply's message.
                            if (!(Globel.DeviceCfgList.Count > 0))
                            {
                                ResetAttr();
                                Common.Globel.WdPro.ChangeText(rcvData.ErrMsg, 110, false);
                            }
                            else
                            {
                                Common.Globel.WdPro.ChangeText("正在获取设备名称，请等待...", 0, rcvData.ChildNum, 0);

                                // A non-empty list moves straight on to reading every device's
                                // name with mode 2. CmdType becomes 2 and one entry per reported
                                // child is expected. No key exchange is queued because Online was
                                // just set to 1.
                                CmdType = 2;
                                WaitCount = rcvData.ChildNum;
                                //获取设备名称
                                SendUdp.Device = new Model.DeviceInfo();
                                SendUdp.CfgNo = 2;
                                // One name request is queued for each listed device.
                                foreach (var item in rcvData.Zones)
                                {
                                    byte[] bCmd = GetData.GetDevAndZoneNum(Globel._CfgDevice.Mac, Globel._CfgDevice.Password,2, item.DevNo,0);
                                    Model.SendData objCmd = new Model.SendData { Data = bCmd, Mac = Globel._CfgDevice.Mac ,BackNum=1};
                                    SendUdp.addSendCmd(objCmd);
                                }
                            }
                        });
                    }
                    else
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            // List progress is scaled to 0–90. With 40 of 100 devices received,
                            // 0.4*90 shows 36.
                            double progress = rcvData.Zones.Count * 1.0 / rcvData.ChildNum;//控制获取列表过程0-90%
                            int percent = (int)(progress * 90);
                            Common.Globel.WdPro.ChangeText(rcvData.ErrMsg, percent, rcvData.ChildNum, rcvData.Zones.Count);
                        });
                    }
                }
                else if (CmdType == 2 && rcvData.CmdType == "02")//响应获取设备、防区名称
                {
                    // The batch is only applied when the reply is finished and holds exactly
                    // WaitCount entries. A finished reply with any other count goes to the
                    // progress branch.
                    if (isWC && rcvData.Zones.Count == WaitCount)
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            foreach (var device in rcvData.Zones)
                            {
                                // Each returned entry is matched to a device by DevNo. Entries
                                // with DevType 0 rename the device, and others rename the zone
                                // with the same ZoneNo under that device.
                                Model.DeviceInfo objPZ = Common.Globel.DeviceCfgList.Where(s => s.DevNo == device.DevNo).FirstOrDefault();
                                if (objPZ == null) continue;
                                if (device.DevType == 0)
                                {
                                    // ColorValue goes back to 0 only when the read name differs
                                    // from the one shown. Otherwise the current mark stays.
                                    if (device.DevName != objPZ.DevName) objPZ.ColorValue = 0;
                                    objPZ.DevName = device.DevName;
                                }
                                else
                                {
                                    if(objPZ.Zones != null && objPZ.Zones.Count>0)
                                    {
                                        var objZone = objPZ.Zones.Where(s => s.ZoneNo == device.ZoneNo).FirstOrDefault();
                                        if (objZone != null)
                                        {
                                            if (device.DevName != objZone.DevName) objZone.ColorValue = 0;
                                            objZone.DevName = device.DevName;
                                        }
                                    }
                                }
                            }
                            // The final count is shown as WaitCount of WaitCount, and the command
                            // state is then cleared.
                            Common.Globel.WdPro.ChangeText("获取名称完成", 110, WaitCount, WaitCount);
                            ResetAttr();
                        });
                    }
                    else
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            // With WaitCount 8 and 3 entries received, 3/8 = 0.375 shows 37.
                            double progress = rcvData.Zones.Count * 1.0 / WaitCount;
                            int percent = (int)(progress * 100);
                            Common.Globel.WdPro.ChangeText("正在获取名称...", percent, WaitCount, rcvData.Zones.Count);
                        });
                    }
                }
                else if (CmdType == 3 && rcvData.CmdType == "03")//响应配置设备、防区名称
                {
                    // Write confirmations are applied under the same rule: finished and exactly
                    // WaitCount entries.
                    if (isWC && rcvData.Zones.Count == WaitCount)
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            foreach (var device in rcvData.Zones)
                            {
                                Model.DeviceInfo objPZ = Common.Globel.DeviceCfgList.Where(s => s.DevNo == device.DevNo).FirstOrDefault();
                                if (objPZ == null) continue;
                                if (device.DevType == 0)
                                {
                                    // ColorValue 1 marks a confirmed write, and the device is
                                    // added to the configuration log.
                                    objPZ.ColorValue = 1;
                                    AddDevicePrgLog(objPZ);
                                }
                                else
                                {
                                    if (objPZ.Zones != null && objPZ.Zones.Count > 0)
                                    {
                                        var objZone = objPZ.Zones.Where(s => s.ZoneNo == device.ZoneNo).FirstOrDefault();
                                        if (objZone != null)
                                        {
                                            objZone.ColorValue = 1;
                                            // The zone takes its parent's MAC before logging, so
                                            // each log entry carries a MAC.
                                            objZone.Mac = objPZ.Mac;
                                            AddDevicePrgLog(objZone);
                                        }
                                    }
                                }
                            }
                            Common.Globel.WdPro.ChangeText("配置名称完成", 110, WaitCount, WaitCount);
                            ResetAttr();
                        });
                    }
                    else
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            // Partial write progress uses the same received/expected ratio as name
                            // reads.
                            double progress = rcvData.Zones.Count * 1.0 / WaitCount;
                            int percent = (int)(progress * 100);
                            Common.Globel.WdPro.ChangeText(rcvData.ErrMsg, percent, WaitCount, rcvData.Zones.Count);
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception during parsing is logged with a timestamp and swallowed, so the
                // callback never throws back into its caller.
                LogHelper.RevLog(DateTime.Now.ToString() + "解析搜索响应失败:" + ex.ToString());
            }
        }

        /// <summary>
        /// Entries are appended to Globel._PRGLogList, which is created on first use and written to
        /// disk when the window closes. The DeviceInfo object itself is added, so writing the same
        /// entry twice lists it twice.
        /// </summary>
        public void AddDevicePrgLog(Model.DeviceInfo device)
        {
            if (Globel._PRGLogList == null) Globel._PRGLogList = new List<Model.DeviceInfo>();
            // DateTime.Now.Date drops the time of day, so each entry records only the day it was
            // written.
            device.PrgTime = DateTime.Now.Date;
            Globel._PRGLogList.Add(device);
        }
    }
}
