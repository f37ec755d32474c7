/*
 * Covers daily campus tasks in three steps: a round trip through ExcelHelper, reading a time that
 * was typed in Excel, and end-time calculation in the music task view model. The Excel tests write
 * temp .xlsx files. They check columns by position, since import reads them by index, not by
 * header.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using NPOI.XSSF.UserModel;
using sing_broadcast.Model;
using sing_broadcast.ViewModel;
using Xunit;
using ZenvaLio.util;

namespace ZenvaLio.Tests
{
    /// <summary>
    /// 校园模式日常任务：Excel 导入导出按位置读写的列、开始时间格式
    /// </summary>
    public class SchoolTests
    {
        [Fact]
        public void ExcelExportThenImportKeepsColumnPositionsAndStartTime()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            var task = new BoardcastTaskModel();
            task.ExecutePlanInfo.StartTime.TS = new TimeSpan(8, 5, 9);
            var table = new DataTable();
            // The 15 headers follow the column order that the importer reads by position.
            foreach (var name in new[] { "开始时间", "结束时间", "主题", "歌曲或列表", "一", "二", "三", "四", "五", "六", "日", "播放方式", "环境", "音量", "状态" })
            {
                table.Columns.Add(name);
            }
            // The empty values at indexes 3 and 5 check that blank cells keep their column and
            // don't shift later values left.
            table.Rows.Add(task.ExecutePlanInfo.StartTime.ToString(), "09:00:00", "课间", "", "✓", "", "✓", "✓", "✓", "", "", "顺序", "全天候", "80", "运行");
            using (var helper = new ExcelHelper(file))
            {
                // The test expects 2 here for one data row written with the header flag on.
                Assert.Equal(2, helper.DataTableToExcel(table, "MySheet", true));
            }

            DataTable read;
            // A second helper reads the file after the first one was disposed.
            using (var helper = new ExcelHelper(file))
            {
                read = helper.ExcelToDataTable("MySheet", true);
            }
            var row = read.Rows[0].ItemArray;
            Assert.Equal(15, row.Length);
            // 08:05:09 must come back as HH:mm:ss text that parses to the same time of day.
            Assert.Equal(new TimeSpan(8, 5, 9), DateTime.ParseExact(row[0].ToString(), "HH:mm:ss", CultureInfo.InvariantCulture).TimeOfDay);
            Assert.Equal("课间", row[2].ToString());
            Assert.Equal("", row[5].ToString());
            Assert.Equal("80", row[13].ToString());
            Assert.Equal("运行", row[14].ToString());
            File.Delete(file);
        }

        [Fact]
        public void ExcelTimeTypedInExcelImportsWithItsTimeOfDay()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("MySheet");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("开始时间");
            var cell = sheet.CreateRow(1).CreateCell(0);
            //Excel 中输入的时间是一天的小数
            cell.SetCellValue(7.75 / 24);
            var style = workbook.CreateCellStyle();
            // The time format marks the cell as a formatted date number, so import gives
            // date-and-time text instead of a bare number.
            style.DataFormat = workbook.CreateDataFormat().GetFormat("h:mm:ss");
            cell.CellStyle = style;
            using (var fs = new FileStream(file, FileMode.Create))
            {
                workbook.Write(fs);
            }

            using (var helper = new ExcelHelper(file))
            {
                var text = helper.ExcelToDataTable("MySheet", true).Rows[0][0].ToString();
                // Only the time of day is compared. The date part comes from Excel's day numbering
                // and is not checked.
                Assert.Equal(new TimeSpan(7, 45, 0), DateTime.ParseExact(text, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture).TimeOfDay);
            }
            File.Delete(file);
        }

        [Fact]
        public void MusicTaskEndTimeIsStartPlusCheckedSongLengths()
        {
            var task = new BoardcastTaskModel();
            task.ExecutePlanInfo.StartTime.TS = new TimeSpan(8, 0, 0);
            // len is in seconds. Only checked songs count: 200 + 3640 = 3840 s, which is 1:04:00,
            // and 8:00:00 plus that gives 09:04:00.
            task.Music.musicList.Add(new AudioModel { type = "1", name = "a", len = "200" });
            task.Music.musicList.Add(new AudioModel { type = "1", name = "b", len = "3640" });
            task.Music.musicList.Add(new AudioModel { type = "1", name = "c", len = "60" });
            var vm = new AddNewMusicTaskWindowVM(task);
            // Musics follows the musicList order, so index 2 is c. Its 60 s must be left out.
            vm.Musics[2].IsChecked = false;

            vm.JiSuanCommand.Execute(null);

            Assert.Equal("09:04:00", vm.Value.ExecutePlanInfo.EndTime.ToString());
        }
    }
}
