/*
 * Round-trips a name table through ExcelHelper.exportLogExcel and ExcelToTableForXLSX. It also
 * checks the false or null results for a blank path, a null table and a file that is no workbook,
 * and reads an .xls file with a gap in its rows through ExcelHelper.Import.
 */
using System.Data;
using System.IO;
using System.Linq;
using deviceNameCfg.Common;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace deviceNameCfg.Tests
{
    /// <summary>
    /// Name export and import as .xlsx (MainWindow, CfgLogs).
    /// </summary>
    public class ExcelTests
    {
        static string TempFile(string name)
        {
            // Beside Globel._ConfigFilePath means inside the per-process temporary folder that
            // Setup.Init creates.
            return Path.Combine(Path.GetDirectoryName(Globel._ConfigFilePath), name);
        }

        [Fact]
        public void ExportedNamesImportBack()
        {
            // The columns and rows MainWindow.ListToTable builds.
            DataTable dt = new DataTable();
            dt.Columns.Add("名称");
            dt.Columns.Add("编号");
            dt.Columns.Add("类型");
            dt.Rows.Add("一号楼", "3", "设备");
            dt.Rows.Add("东门 Gate", "3.12", "防区");
            dt.Rows.Add("", "4", "设备");
            // An imported name is not held to NameMaxLen: wider than a column can be.
            dt.Rows.Add(new string('A', 250), "5", "设备");
            string file = TempFile("names.xlsx");

            Assert.True(ExcelHelper.exportLogExcel(dt, file));

            DataTable read = ExcelHelper.ExcelToTableForXLSX(file);
            // The header row comes back as the column names, in the order written.
            Assert.Equal(new[] { "名称", "编号", "类型" }, new[] { read.Columns[0].ColumnName, read.Columns[1].ColumnName, read.Columns[2].ColumnName });
            // Four rows means the header row is not counted as data and the blank-named row is
            // kept.
            Assert.Equal(4, read.Rows.Count);
            // A blank name comes back as an empty cell, which the import reads as "".
            for (int i = 0; i < 4; i++)
                Assert.Equal(dt.Rows[i].ItemArray, read.Rows[i].ItemArray.Select(v => v.ToString()));
        }

        [Fact]
        public void BlankPathOrNoTableExportsNothing()
        {
            string file = TempFile("none.xlsx");
            // An empty table with a blank path and a null table with a good path must both give
            // false.
            Assert.False(ExcelHelper.exportLogExcel(new DataTable(), " "));
            Assert.False(ExcelHelper.exportLogExcel(null, file));
            // Neither failed call may leave a file at the good path.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void FileThatIsNoWorkbookImportsAsNull()
        {
            string file = TempFile("names.txt");
            // Comma-separated text is no workbook: both readers must give null for it, just as the
            // XLSX reader does for a path that does not exist.
            File.WriteAllText(file, "名称,编号,类型");
            Assert.Null(ExcelHelper.ExcelToTableForXLSX(file));
            Assert.Null(ExcelHelper.ExcelToTableForXLSX(TempFile("missing.xlsx")));
            Assert.Null(ExcelHelper.Import(file));
        }

        [Fact]
        public void XlsImportReadsRowsAfterAMissingOne()
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            sheet.CreateRow(0).CreateCell(0).SetCellValue("名称");
            sheet.CreateRow(1).CreateCell(0).SetCellValue("一号楼");
            // Row 2 is never created, so the sheet has a gap; Import must still reach row 3 and
            // give two data rows under the header.
            sheet.CreateRow(3).CreateCell(0).SetCellValue("东门");
            string file = TempFile("names.xls");
            // File.Create overwrites any file of that name left by an earlier run in the same
            // folder.
            using (FileStream fs = File.Create(file))
                workbook.Write(fs);

            DataTable read = ExcelHelper.Import(file);
            Assert.Equal(new[] { "一号楼", "东门" }, read.Rows.Cast<DataRow>().Select(r => r[0]));
        }
    }
}
