/*
 * Moves tabular data between ADO.NET DataTables and Excel workbooks through NPOI, and maps tables
 * onto objects. Both export methods write a header row from the column names and one text cell per
 * value. They then size the columns with setColumnsWidth, buffer the workbook in memory and
 * overwrite the target file. Import reads the legacy .xls format as display strings, while
 * ExcelToTableForXLSX reads .xlsx through GetValueTypeForXLSX, which tells booleans, numbers, text
 * and formulas apart. TableToListModel turns a table into typed objects by matching column names
 * to property names. File and format failures in the export and import methods come back as false
 * or null instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Reflection;
using NPOI.XSSF.UserModel;

namespace deviceNameCfg.Common
{
    /// <summary>
    /// 表格帮助类
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dt">源DataTable</param>
        /// <param name="file">保存位置</param>
        public static bool TableToExcelForXLS(DataTable dt, string file)
        {
            // A null table writes nothing. An empty table still gives a file with just the header
            // row, or an empty sheet if it has no columns.
            if (dt == null)
                return false;
            FileStream fileStream = null;
            try
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();
                // One sheet named "Test". The single style created below is shared by header and
                // data cells, so both look the same.
                ISheet sheet = hssfworkbook.CreateSheet("Test");
                //创建单元格样式
                ICellStyle cellStyle = hssfworkbook.CreateCellStyle();
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.Alignment = HorizontalAlignment.Center;
                //创建字体样式
                IFont font = cellStyle.GetFont(hssfworkbook);
                font.FontName = "Microsoft YaHei";
                //创建表头
                IRow headerRow = sheet.CreateRow(0);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    ICell cell = headerRow.CreateCell(i);
                    cell.SetCellValue(dt.Columns[i].ColumnName);
                    cell.CellStyle = cellStyle;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //创建数据行
                    IRow dataRow = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        ICell cell = dataRow.CreateCell(j);
                        // Every value is written as text via ToString, so numbers and dates lose
                        // their type in the file, and DBNull becomes an empty string.
                        cell.SetCellValue(dt.Rows[i][j].ToString());
                        cell.CellStyle = cellStyle;
                    }
                }
                //自动适应宽度
                setColumnsWidth(sheet, dt.Columns.Count);
                //保存文件
                var ms = new MemoryStream();
                hssfworkbook.Write(ms);
                byte[] bytes = ms.ToArray();
                using (fileStream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Flush();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="file">保存位置</param>
        public static bool TableToExcelForXLSX(DataTable dt, string file)
        {
            // Same layout as TableToExcelForXLS but in the .xlsx format.
            if (dt == null)
                return false;
            FileStream fs = null;
            try
            {
                //用nopi.xssfworkbook创建excel（xlsx，07及以上版本），使用HSSFWorkbook为xls（03及以下）
                XSSFWorkbook xssfworkbook = new XSSFWorkbook();
                ISheet sheet = xssfworkbook.CreateSheet("Test");
                //创建单元格样式
                XSSFCellStyle cellStyle = xssfworkbook.CreateCellStyle() as XSSFCellStyle;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.Alignment = HorizontalAlignment.Center;
                //创建字体样式
                XSSFFont font = cellStyle.GetFont();
                font.FontName = "Microsoft YaHei";
                // Bold is set on the shared style, so in .xlsx output the data cells are bold as
                // well as the header.
                font.IsBold = true;
                //创建表头
                IRow headerRow = sheet.CreateRow(0);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    ICell cell = headerRow.CreateCell(i);
                    cell.SetCellValue(dt.Columns[i].ColumnName);
                    cell.CellStyle = cellStyle;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //创建数据行
                    IRow dataRow = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        ICell cell = dataRow.CreateCell(j);
                        cell.SetCellValue(dt.Rows[i][j].ToString());
                        cell.CellStyle = cellStyle;
                    }
                }
                //列宽自适应
                setColumnsWidth(sheet, dt.Columns.Count);
                var ms = new MemoryStream();
                xssfworkbook.Write(ms);
                byte[] bytes = ms.ToArray();
                using (fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
        /// <summary>
        /// 列宽自适应
        /// </summary>
        /// <param name="sheet">sheet对象</param>
        /// <param name="Columns">列总数</param>
        public static void setColumnsWidth(ISheet sheet, int Columns)
        {
            for (int i = 0; i < Columns; i++)
            {
                // NPOI widths are in 1/256 of a character, and the column's current width in
                // characters is the minimum. Only rows from 1 onward are measured, so header text
                // doesn't widen a column. Each of those rows must exist, which the export methods
                // ensure by creating every row. A cell counts its encoded byte length plus 10:
                // "ABC" in a one-byte-per-letter encoding gives 13, stored as 13 * 256 = 3328.
                int colWidth = sheet.GetColumnWidth(i) / 256;
                for (int j = 1; j <= sheet.LastRowNum; j++)
                {
                    IRow row = sheet.GetRow(j);

                    if (row.GetCell(i) != null)
                    {
                        ICell cell = row.GetCell(i);
                        int length = System.Text.Encoding.Default.GetBytes(cell.ToString()).Length + 10;//len这里加了10，是为了兼容中文

                        if (colWidth < length)
                        {
                            colWidth = length;
                        }
                    }
                }
                // NPOI rejects widths above 255 characters, so a longer cell text gets the widest
                // column.
                sheet.SetColumnWidth(i, Math.Min(colWidth, 255) * 256);
            }

        }

        /// <summary>
        /// Always writes the .xlsx format, whatever the extension of filePath. A blank path or a
        /// null table returns false without touching the disk.
        /// </summary>
        public static bool exportLogExcel(DataTable table, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || table == null)
                return false;

            return TableToExcelForXLSX(table, filePath);
        }
        /// <summary>
        /// 读取 excel
        /// </summary>
        /// <param name="strFileName">excel文档路径</param>
        /// <returns></returns>
        public static DataTable Import(string strFileName)
        {
            DataTable dt = new DataTable();

            FileStream file = null;
            try
            {
                // Reads only the .xls format, from the first sheet, with row 0 as headers and
                // every value as its display string. Like ExcelToTableForXLSX, any failure returns
                // null.
                HSSFWorkbook hssfworkbook;
                using (file = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
                {
                    hssfworkbook = new HSSFWorkbook(file);
                }
                ISheet sheet = hssfworkbook.GetSheetAt(0);
                IRow headerRow = sheet.GetRow(0);
                // LastCellNum is one more than the index of the last header cell, so cellCount is
                // the number of columns. Cells of data rows at or past it are ignored.
                int cellCount = headerRow.LastCellNum;

                for (int j = 0; j < cellCount; j++)
                {
                    ICell cell = headerRow.GetCell(j);
                    // A blank header cell inside LastCellNum is null here and throws, and so does
                    // a repeated header text, because column names must be unique. Either one
                    // makes the import return null.
                    dt.Columns.Add(cell.ToString());
                }
                for (int i = (sheet.FirstRowNum + 1); i <= sheet.LastRowNum; i++)
                {
                    // A row that was never created in the sheet is null and is skipped.
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                        continue;
                    DataRow dataRow = dt.NewRow();
                    // Starts at the row's first cell. Cells that are missing or never read stay
                    // DBNull, so a row with gaps keeps each value in its own column.
                    for (int j = row.FirstCellNum; j < cellCount; j++)
                    {
                        if (row.GetCell(j) != null)
                            dataRow[j] = row.GetCell(j).ToString();
                    }
                    dt.Rows.Add(dataRow);
                }
            }
            catch { return null; }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
            return dt;
        }
        /// <summary>
        /// 将excel中的数据导出到DataTable中
        /// </summary>
        /// <param name="file">excel工作薄所在的路径</param>
        /// <returns>返回的DataTable</returns>
        
         public static DataTable ExcelToTableForXLSX(string file)
        {
            // Like Import, this returns null on any failure, including a repeated header text.
            // Rows that are missing or whose read cells are all blank are skipped.
            FileStream fs = null;
            try
            {
                DataTable dt = new DataTable();
                using (fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    ISheet sheet = xssfworkbook.GetSheetAt(0);
                    // Headers come from the sheet's first existing row, so leading empty rows are
                    // passed over, unlike Import. An empty first sheet has no header row and the
                    // method returns null.
                    IRow headerRow = sheet.GetRow(sheet.FirstRowNum);
                    //循环excel第一行标题行头添加到DataTable表
                    List<int> ColumnsIndex = new List<int>();
                    for (int columnIndex = 0; columnIndex < headerRow.LastCellNum; columnIndex++)
                    {
                        object valueType = GetValueTypeForXLSX(headerRow.GetCell(columnIndex) as XSSFCell); //得到标题类型
                       
                        // A blank header gets a generated name, so an empty third cell becomes
                        // "Columns2". Numeric and boolean headers become their ToString text.
                        if (valueType == null || valueType.ToString() == string.Empty)
                        {
                            //标题没有对应的列名的话自动生成为Columns+列序号，然后加入到DataTable中
                           dt .Columns .Add (new DataColumn ("Columns" + columnIndex .ToString ()));
                        }
                        else
                            dt.Columns.Add(new DataColumn(valueType.ToString())); //标题加入到DataTable

                      
                        //此标题加入DataTable的列 
                        ColumnsIndex.Add(columnIndex);

                        
                    }
                    // startRow为数据行起始位置的行数（比如第一行为标题行，则数据行的起始位置为firstRow+1即第二行）
                    for (int rowIndex = sheet.FirstRowNum + 1; rowIndex <= sheet.LastRowNum; rowIndex++)
                    {
                        IRow sheetRow = sheet.GetRow(rowIndex);
                        if (sheetRow == null)
                            continue;
                        // Columns created from a name alone have the string type, so each value
                        // read below is stored in a string column.
                        DataRow dataRow = dt.NewRow(); //DataTable中数据行                  
                       //判断行中是否还有数据，若为空的话不添加到DataTable表中
                        bool rowIsNotEmpty = false;
                        foreach (int col in ColumnsIndex)
                        {
                            dataRow [col] = GetValueTypeForXLSX(sheetRow.GetCell(col) as XSSFCell);

                            if (dataRow[col] != null && dataRow[col].ToString() != string.Empty)
                            {
                                rowIsNotEmpty = true;
                            }
                        }
                        if(rowIsNotEmpty)
                        {
                            dt.Rows.Add(dataRow);
                        }
                    }
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
           
        }

        /// <summary>
        /// Maps a cell to a .NET value by its stored type: null for a missing or blank cell, then
        /// bool, double for numbers and date serials, string, or the error code. Any other type,
        /// such as a formula, comes back as its formula text rather than its result, for example
        /// "=SUM(A1:A2)".
        /// </summary>
        private static object GetValueTypeForXLSX(XSSFCell cell)
        {
            if (cell == null)
            {
                return null;
            }
            switch (cell.CellType)
            {
                case CellType.Blank: //空值
                    {
                        return null;
                    }
                case CellType.Boolean: //boolean型值
                    {
                        return cell.BooleanCellValue;
                    }
                case CellType.Numeric: //数字型数值
                    {
                        return cell.NumericCellValue;
                    }
                case CellType.String: //字符串型值
                    {
                        return cell.StringCellValue;
                    }
                case CellType.Error: //错误类型值
                    {
                        return cell.ErrorCellValue;
                    }
                default:
                    return "=" + cell.CellFormula;
            }
        }

        /// <summary>
        /// DataTable 转换为List 集合
        /// </summary>
        /// <typeparam name="T">要转换的实体</typeparam>
        /// <param name="dt">要转换的DataTable </param>
        /// <returns></returns>
        public static List<T> TableToListModel<T>(DataTable dt) where T : new()
        {
            // A null table gives an empty list. Each row gives one new T, even when no column
            // matches any property.
            List<T> list = new List<T>();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    T t = new T();
                    // Only public properties whose name matches a column are set. The others keep
                    // whatever new T() gave them.
                    PropertyInfo[] propertys = t.GetType().GetProperties();
                    foreach (PropertyInfo pi in propertys)
                    {
                        string tempName = pi.Name;
                        if (row.Table.Columns.Contains(tempName))
                        {
                            if (!pi.PropertyType.IsGenericType)
                            {
                                // Empty text, which includes DBNull, sets null. Otherwise
                                // Convert.ChangeType converts the cell, so "12" becomes 12 for an
                                // int property, and text that doesn't fit the type throws out of
                                // this method.
                                pi.SetValue(t, string.IsNullOrEmpty(row[tempName].ToString()) ? null : Convert.ChangeType(row[tempName], pi.PropertyType), null);
                            }
                            else
                            {
                                Type genericTypeDefinition = pi.PropertyType.GetGenericTypeDefinition();
                                // Nullable<T> converts to its underlying type, so "3.5" fills a
                                // double? with 3.5. Any other generic property, such as a list, is
                                // left unset.
                                if (genericTypeDefinition == typeof(Nullable<>))
                                {
                                    pi.SetValue(t, string.IsNullOrEmpty(row[tempName].ToString()) ? null : Convert.ChangeType(row[tempName], Nullable.GetUnderlyingType(pi.PropertyType)), null);
                                }
                            }
                        }

                    }
                    list.Add(t);
                }
            }
            return list;
        }



    }
}
