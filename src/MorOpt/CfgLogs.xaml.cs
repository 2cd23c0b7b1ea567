/*
 * Window that filters the in-memory log list Globel._PRGLogList by date range and MAC keyword,
 * then exports the shown rows to an .xls file. A query replaces the grid's items and reports the
 * count. An export reads the grid into a table on the UI thread, writes the file on a background
 * thread and reports back through ThreadHelp.SetUiControl.
 */
using deviceNameCfg.Common;
using deviceNameCfg.Model;
using HySkin;
using Microsoft.Win32;
using System;
using System.Data;
using System.Linq;
using System.Windows;

namespace deviceNameCfg.MorOpt
{
    /// <summary>
    /// CfgLogs.xaml 的交互逻辑
    /// </summary>
    public partial class CfgLogs : HyWindow
    {
        public CfgLogs()
        {
            InitializeComponent();
            date_Begin.SelectedDate = DateTime.Now;
            date_End.SelectedDate = DateTime.Now;
            // The end picker cannot browse past today.
            date_End.DisplayDateEnd = DateTime.Now;
        }

        private void btn_Query_Click(object sender, RoutedEventArgs e)
        {
            this.lstLoginfo.ItemsSource = null;
            // An empty picker leaves that end of the range open.
            DateTime endTime = DateTime.MaxValue;
            DateTime startTime = DateTime.MinValue;
            if (date_End.SelectedDate.HasValue)
                endTime = Convert.ToDateTime(date_End.SelectedDate.ToString()).Date.AddDays(1).AddTicks(-1);

            if (date_Begin.SelectedDate.HasValue)
                startTime = Convert.ToDateTime(date_Begin.SelectedDate.ToString());

            // The MAC test is a case-insensitive substring match, e.g. keyword "ab12" matches a
            // Mac containing "AB12"; an empty keyword skips the test.
            string mac = tb_keyWord.Text;
            if (string.IsNullOrEmpty(mac))
            {
                var list = Globel._PRGLogList.Where(s => s.PrgTime >= startTime && s.PrgTime <= endTime).ToList();
                this.lstLoginfo.ItemsSource = list;
                MsgBox.Show(1, "查询完成共：" + list.Count + "条记录");
            }
            else
            {
                var list = Globel._PRGLogList.Where(s => s.Mac.ToUpper().Contains(mac.ToUpper()) && s.PrgTime >= startTime && s.PrgTime <= endTime).ToList();
                this.lstLoginfo.ItemsSource = list;
                MsgBox.Show(1, "查询完成共：" + list.Count + "条记录");
            }
        }

        private void btn_Export_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "导出Excel";
            saveFileDialog.Filter = "Excel文件(*.xls)|*.xls";
            saveFileDialog.FileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (saveFileDialog.ShowDialog() == true)
            {
                // The button stays disabled until the background work reports back, on both the
                // success and the exception path, so a second export cannot start from it
                // meanwhile.
                btn_Export.IsEnabled = false;
                var filePath = saveFileDialog.FileName;
                // The grid is read here, before the thread starts, because WPF controls may only
                // be accessed from the UI thread.
                var dataTable = Globel.DataGridToTable(lstLoginfo);
                ThreadHelp.Start(() =>
                {
                    try
                    {
                        var flag = ExcelHelper.exportLogExcel(dataTable, filePath);
                        ThreadHelp.SetUiControl(() =>
                        {
                            if (flag)
                                MsgBox.Show(1, "导出完成");
                            else
                                MsgBox.Show(2, "导出失败");
                            btn_Export.IsEnabled = true;
                        });
                    }
                    catch
                    {
                        ThreadHelp.SetUiControl(() =>
                        {
                            btn_Export.IsEnabled = true;
                            MsgBox.Show(2, "导出失败");
                        });
                    }
                });
            }
        }
    }
}
