/*
 * Moves tabular data between a System.Data DataTable and an Excel file with NPOI, writing either
 * the older .xls or the newer .xlsx format. An instance remembers one file name, and each export
 * or import opens a FileStream into the fs field that stays open after the method returns. Dispose
 * closes the stream from the latest call, so the helper belongs in a using block.
 */
using System;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace ZenvaLio.util
{
    /// <summary>
    /// Excel 读写（NPOI），单元格按位置读写
    /// </summary>
    public class ExcelHelper : IDisposable
    {
        private string fileName;
        private IWorkbook workbook;
        /// <summary>
        /// Set by whichever method ran last and closed only in Dispose.
        /// </summary>
        private FileStream fs;

        public ExcelHelper(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// 将DataTable写入Excel
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="sheetName">工作表名</param>
        /// <param name="isColumnWritten">是否写入列名</param>
        /// <returns>写入的行数</returns>
        public int DataTableToExcel(DataTable data, string sheetName, bool isColumnWritten)
        {
            // Only a name ending in .xls (any case) gets the binary HSSF workbook; every other
            // name, including .xlsx or no extension at all, gets XSSF.
            if (fileName.EndsWith(".xls", StringComparison.CurrentCultureIgnoreCase))
            {
                workbook = new HSSFWorkbook();
            }
            else
            {
                workbook = new XSSFWorkbook();
            }
            ISheet sheet = workbook.CreateSheet(sheetName);
            int count = 0;
            if (isColumnWritten)
            {
                // The header row takes row 0 and pushes the data down by one, and it is counted in
                // the returned total.
                IRow row = sheet.CreateRow(count++);
                for (int j = 0; j < data.Columns.Count; ++j)
                {
                    row.CreateCell(j).SetCellValue(data.Columns[j].ColumnName);
                }
            }
            for (int i = 0; i < data.Rows.Count; ++i)
            {
                IRow row = sheet.CreateRow(count++);
                for (int j = 0; j < data.Columns.Count; ++j)
                {
                    // Every value is written as text through ToString, so numbers and dates lose
                    // their type in the sheet; DBNull becomes an empty string.
                    row.CreateCell(j).SetCellValue(data.Rows[i][j].ToString());
                }
            }
            // The file is created or overwritten only after the whole workbook has been built in
            // memory.
            fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            workbook.Write(fs);
            // Example: 3 data rows with headers return 4; the same rows without headers return 3.
            return count;
        }

        /// <summary>
        /// 将Excel中的数据导入到DataTable中，工作表不存在时读第一个
        /// </summary>
        /// <param name="sheetName">工作表名</param>
        /// <param name="isFirstRowColumn">第一行是否是列名</param>
        public DataTable ExcelToDataTable(string sheetName, bool isFirstRowColumn)
        {
            DataTable data = new DataTable();
            // Opened read-only; WorkbookFactory works out .xls or .xlsx from the file content, not
            // from the name.
            fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            workbook = WorkbookFactory.Create(fs);
            // A sheet name that is not found falls back to the first sheet.
            ISheet sheet = workbook.GetSheet(sheetName) ?? workbook.GetSheetAt(0);
            IRow firstRow = sheet.GetRow(sheet.FirstRowNum);
            if (firstRow == null)
            {
                return data;
            }
            // The first row fixes the column count; LastCellNum is one past the last cell index,
            // so cells 0 to 4 give 5 columns.
            int cellCount = firstRow.LastCellNum;
            for (int i = 0; i < cellCount; ++i)
            {
                ICell cell = firstRow.GetCell(i);
                // A null or empty name makes DataTable assign defaults like Column1, which also
                // covers blank header cells; two equal header texts make Add throw.
                data.Columns.Add(isFirstRowColumn && cell != null ? cell.ToString() : null);
            }
            // Example: with headers on row 0, data starts at row 1; without headers, row 0 is read
            // as data as well.
            int startRow = isFirstRowColumn ? sheet.FirstRowNum + 1 : sheet.FirstRowNum;
            for (int i = startRow; i <= sheet.LastRowNum; ++i)
            {
                IRow row = sheet.GetRow(i);
                if (row == null)
                {
                    continue;
                }
                DataRow dataRow = data.NewRow();
                // Cells beyond the header width are dropped, and a short row leaves its remaining
                // columns as DBNull.
                for (int j = 0; j < cellCount && j < row.LastCellNum; ++j)
                {
                    ICell cell = row.GetCell(j);
                    if (cell == null)
                    {
                        continue;
                    }
                    //日期、时间单元格保留时分秒
                    if (cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell))
                    {
                        dataRow[j] = cell.DateCellValue.Value.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow[j] = cell.ToString();
                    }
                }
                // Rows that NPOI returns as null are skipped entirely, so positions in the
                // DataTable can differ from sheet row numbers.
                data.Rows.Add(dataRow);
            }
            return data;
        }

        public void Dispose()
        {
            // Null when neither method has run, so disposing an unused helper does nothing.
            if (fs != null)
            {
                fs.Close();
            }
        }
    }
}
