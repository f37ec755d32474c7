/*
 * Shows the daily tasks stored in the SQLite table day_task for the date in datePicker, and lets
 * the user add, edit, import, copy, paste, delete, run or stop them and attach broadcast entries,
 * which are kept as a JSON list in each task's detail column. QueryFromDB fills dailyTaskModels,
 * and dataGrid is rebound to it after every change. isSelectAll decides whether an action covers
 * every row or only the selected one. After the first load, a one-second DispatcherTimer reloads
 * today's tasks once per minute. For each running task it works out every broadcast's time and,
 * once that minute arrives, synthesizes the text to a wav file and plays it. Playback goes either
 * through the shared CMediaPlayer or, when the playClass setting is 2, through one NAudio WaveOut
 * per enabled sound device. curBoardcastTaskModel, _musicList and _currentMusic hold the playback
 * state that GetNextMusic reads to choose the next track.
 */
using ZenvaLio.business;
using ZenvaLio.model;
using ZenvaLio.util;
using ZenvaLio.windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using sing_broadcast.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using elteNia;
using elteNia.business;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;

namespace ZenvaLio.pages
{
    /// <summary>
    /// DailyTaskPage2.xaml 的交互逻辑
    /// </summary>
    public partial class DailyTaskPage2 : Page
    {
        /// <summary>
        /// Broadcast entries of the task last selected in dataGrid, deserialized from its detail by
        /// ShowBoardcast; the broadcast-grid edit and delete handlers change this list and
        /// serialize it back into that task's detail.
        /// </summary>
        ObservableCollection<sing_broadcast.Model.BoardcastTaskModel> boardcastTaskModels = null;
        /// <summary>
        /// Rows shown in dataGrid. QueryFromDB replaces it with a new collection on every call, so
        /// each caller rebinds ItemsSource (null, then the collection) to make the grid show the
        /// new instance.
        /// </summary>
        ObservableCollection<DailyTaskModel> dailyTaskModels = null;
        /// <summary>
        /// Only the time-table add and delete handlers use this; they change its li list and its
        /// index.
        /// </summary>
        TimeTablet timeTablet = null;
        /// <summary>
        /// True after AllBtn checks every row; run, stop, delete, copy and add-broadcast then act
        /// on all of dailyTaskModels instead of dataGrid.SelectedIndex. dataGrid_SelectionChanged
        /// sets it back to false.
        /// </summary>
        bool isSelectAll;
        /// <summary>
        /// Created once in Page_Loaded; drives PlayTimer_Tick every second.
        /// </summary>
        private DispatcherTimer mDataTimer;

        public DailyTaskPage2()
        {
            InitializeComponent();

            // musicPlayer is the single player used for both tones and music when playClass is not
            // 2; subscribing OnNext lets it keep a music list going after each track ends.
            musicPlayer = CMediaPlayer.GetInstace(1);
            musicPlayer.Next += OnNext;
        }

        /// <summary>
        /// Runs when musicPlayer raises Next. It asks GetNextMusic for the following track and
        /// stops when that returns null, which happens for tone broadcasts, a null list or any
        /// failure.
        /// </summary>
        private void OnNext()
        {
            _currentMusic = GetNextMusic();
            if (_currentMusic == null)
            {
                return;
            }
            // A type of "0" marks a local file played from path; any other type is played from url
            // with its display name.
            if ("0".Equals(_currentMusic.type))
            {
                musicPlayer.PlayLocal(_currentMusic.path);
            }
            else
            {
                musicPlayer.PlayRemote(_currentMusic.url, _currentMusic.name);
            }
        }

        /// <summary>
        /// Chooses the track that follows _currentMusic in _musicList for curBoardcastTaskModel.
        /// "顺序" gives sequential order with wrap-around; any other playOrder picks at random. Any
        /// exception, such as a null list, falls through to the final return null.
        /// </summary>
        private sing_broadcast.Model.AudioModel GetNextMusic()
        {
            try
            {
                // A tone broadcast plays its single generated file once, so it never gets a next
                // track.
                if (curBoardcastTaskModel.IsTone)
                {
                    return null;
                }
                string playOrder = curBoardcastTaskModel.Music.playOrder;
                int size = _musicList.Count();
                if ("顺序".Equals(playOrder))
                {
                    // On the first call after a list starts, _currentMusic is null, IndexOf gives
                    // -1, and index + 1 selects item 0. With 3 tracks and the current one at index
                    // 2, the first track comes next.
                    int index = _musicList.IndexOf(_currentMusic);
                    if (index == size - 1)
                    {
                        return _musicList.FirstOrDefault();
                    }
                    else
                    {
                        return _musicList[index + 1];
                    }
                }
                else
                {
                    int index = 0;
                    // Random.Next excludes the upper bound, so with size 3 the index is 0, 1 or 2.
                    // An empty list makes the indexer throw, and the catch turns that into null.
                    index = new Random().Next(0, size);
                    return _musicList[index];
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Toggles the check mark on every row together with isSelectAll. The flag is assigned
        /// inside the loops, so with no rows it keeps its old value.
        /// </summary>
        private void AllBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isSelectAll)//全选
                {
                    foreach (var item in dailyTaskModels)
                    {
                        item.Check = "✓";
                        isSelectAll = true;
                    }
                }
                else//取消
                {
                    foreach (var item in dailyTaskModels)
                    {
                        item.Check = "";
                        isSelectAll = false;
                    }
                }
                // Redraws the rows so the changed Check text appears in the grid.
                dataGrid.Items.Refresh();
            }
            catch (Exception ex)
            {
            }


        }


        /// <summary>
        /// Deletes from the database before removing from the collection. In select-all mode every
        /// shown row goes. Otherwise only the row at SelectedIndex goes; with nothing selected,
        /// ElementAt(-1) throws and the catch leaves both the table and the grid unchanged.
        /// </summary>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isSelectAll)
                {
                    DeleteDB(dailyTaskModels);
                    dailyTaskModels.Clear();
                }
                else
                {
                    int index = dataGrid.SelectedIndex;
                    DailyTaskModel dailyTaskModel = dailyTaskModels.ElementAt(index);
                    DeleteDB(dailyTaskModel);
                    dailyTaskModels.RemoveAt(index);
                }
                // Rebinding the same collection forces the grid to rebuild its rows after the
                // removal.
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = dailyTaskModels;
                dataGrid.Items.Refresh();
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Issues one delete per row, keyed on each row's Id.
        /// </summary>
        private void DeleteDB(ObservableCollection<DailyTaskModel> dailyTaskModels)
        {
            foreach (DailyTaskModel dailyTaskModel in dailyTaskModels)
            {
                DeleteDB(dailyTaskModel);
            }
        }

        /// <summary>
        /// Deletes the single day_task row whose id equals p.Id. The value is wrapped in single
        /// quotes, the same way QueryFromDB passes its where values.
        /// </summary>
        private void DeleteDB(DailyTaskModel p)
        {
            string tableName = "day_task";
            string[] cols = { "id" };
            string[] colsvalues = { "'" + p.Id + "'" };
            string[] colscmps = { "=" };
            SqLiteFactory.GetInstance().DeleteValuesAND(tableName, cols, colsvalues, colscmps);
        }


        /// <summary>
        /// Opens the task editor with null, meaning a new task. Only on an OK result is the
        /// returned model added to the grid and stored. Insert2DB then gives it a fresh GUID Id;
        /// because the grid holds the same object, the row gets that Id as well.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dailyTaskModels == null)
                {
                    dailyTaskModels = new ObservableCollection<DailyTaskModel>();
                }
                DailyTaskWindow2 dailyTaskWindow = new DailyTaskWindow2(null);
                bool? result = dailyTaskWindow.ShowDialog();
                if (result == true)
                {
                    dailyTaskModels.Add(dailyTaskWindow.dailyTaskModel);
                    dataGrid.ItemsSource = null;
                    dataGrid.ItemsSource = dailyTaskModels;
                    dataGrid.Items.Refresh();
                    List<DailyTaskModel> dms = new List<DailyTaskModel>();
                    dms.Add(dailyTaskWindow.dailyTaskModel);
                    Insert2DB(dms);
                }
            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Imports tasks from a spreadsheet, stores them, then reloads the grid for the picked
        /// date. ReadExcel shows its own error message and returns null on failure.
        /// </summary>
        private void ImpBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFiledlg = new OpenFileDialog();
                openFiledlg.Multiselect = false;
                openFiledlg.Title = "file";
                openFiledlg.Filter = "电子表格文件(*.xlsx;*.xls)|*.xlsx;*.xls;";//过滤xlsx文件
                if (openFiledlg.ShowDialog().Value)
                {
                    var fileName = openFiledlg.FileName;
                    if (fileName != null && fileName.Length > 0)
                    {
                        // After ShowTask reloads, only imported rows dated on the picked day, or
                        // with an empty day, appear in the grid.
                        List<DailyTaskModel> dailyTaskModels = ReadExcel(fileName);
                        Insert2DB(dailyTaskModels);
                        ShowTask();
                    }

                    MessageBox.Show("导入成功");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Reloads the grid for the date in datePicker, normalized to yyyy-MM-dd because that is
        /// how the day column is compared. If the picker text cannot be parsed, a message is shown
        /// and the grid keeps its current rows.
        /// </summary>
        private void ShowTask()
        {
            try
            {
                string dayStr = DateTime.Parse(datePicker.Text).ToString("yyyy-MM-dd");
                QueryFromDB(dayStr);
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = dailyTaskModels;
                dataGrid.Items.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the tasks for dayStr into a new dailyTaskModels. The two conditions are OR'ed, so
        /// rows with an empty day show up under every date. Rows are ordered by the start text and
        /// capped at 100 by "limit 0,100".
        /// </summary>
        private void QueryFromDB(string dayStr)
        {
            try
            {
                System.Data.SQLite.SQLiteDataReader result = null;
                string[] cols = { "id", "day", "start", "end", "title", "location", "status", "detail" };
                string[] wheres = { "day", "day" };
                string[] wherecmps = { "=", "=" };
                string[] whereValues = { "'" + dayStr + "'", "''" };
                // start is sorted as text, which matches time order only for zero-padded HH:mm
                // values: "09:00" sorts before "10:30", but "9:00" sorts after "10:00".
                result = elteNia.sqlLite.SqLiteFactory.GetInstance().ReadTableOr("day_task", cols, wheres, wherecmps, whereValues, "order by start asc limit 0,100");
                // The new collection is assigned before reading begins. If a read fails part-way,
                // the rows read so far remain and the rest are skipped silently.
                dailyTaskModels = new ObservableCollection<DailyTaskModel>(); ;
                while (result.Read())
                {
                    // GetString throws on a NULL column, so a row with any NULL field ends the
                    // loop through the catch below.
                    string id = result.GetString(result.GetOrdinal("id"));
                    string title = result.GetString(result.GetOrdinal("title"));
                    string start = result.GetString(result.GetOrdinal("start"));
                    string status = result.GetString(result.GetOrdinal("status"));
                    string end = result.GetString(result.GetOrdinal("end"));
                    string day = result.GetString(result.GetOrdinal("day"));
                    string location = result.GetString(result.GetOrdinal("location"));
                    string detail = result.GetString(result.GetOrdinal("detail"));
                    DailyTaskModel dailyTaskModel = new DailyTaskModel();
                    dailyTaskModel.Id = id;
                    dailyTaskModel.Title = title;
                    dailyTaskModel.StartTime = start;
                    dailyTaskModel.EndTime = end;
                    dailyTaskModel.Date = day;
                    dailyTaskModel.Status = status;
                    dailyTaskModel.Location = location;
                    dailyTaskModel.detail = detail;
                    dailyTaskModels.Add(dailyTaskModel);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes each model as a new day_task row. The Id is always replaced with a new GUID
        /// first, so imported or pasted rows never reuse an existing id. Values are positional: id,
        /// day, start, end, title, location, status, detail, the same order QueryFromDB reads. A
        /// failure stops the loop; rows already inserted stay in the table.
        /// </summary>
        private void Insert2DB(List<DailyTaskModel> models)
        {
            try
            {
                foreach (DailyTaskModel dailyTaskModel in models)
                {
                    string uuid = Guid.NewGuid().ToString();
                    dailyTaskModel.Id = uuid;
                    SqLiteFactory.GetInstance().InsertValues("day_task", new string[] { uuid, dailyTaskModel.Date, dailyTaskModel.StartTime, dailyTaskModel.EndTime, dailyTaskModel.Title, dailyTaskModel.Location, dailyTaskModel.Status, dailyTaskModel.detail });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns the sheet named MySheet, with a header row, into task models. It reads by column
        /// position: 0 date, 1 start, 2 end, 3 title, 4 location. This matches the template written
        /// by expBtn_Click, so an exported template can be filled in and read back. Every imported
        /// task starts in the running state "运行".
        /// </summary>
        private List<DailyTaskModel> ReadExcel(string fileName)
        {
            try
            {
                List<DailyTaskModel> dailyTaskModels = new List<DailyTaskModel>();
                using (ExcelHelper helper = new ExcelHelper(fileName))
                {
                    var dt = helper.ExcelToDataTable("MySheet", true);
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        DailyTaskModel dailyTaskModel = new DailyTaskModel();
                        // zh-CN lets the patterns that contain 月 match months written that way;
                        // the culture and format list are rebuilt for each row.
                        IFormatProvider culture = new System.Globalization.CultureInfo("zh-CN", true);
                        string[] formatArray = { "dd-M月-yyyy",
                                                        "d-M月-yyyy",
                                                        "yyyy-MM-dd",
                                                        "MM/yyyy/dd",
                                                        "yyyyMMdd",
                                                        "yyyy/MM/dd",
                                                        "yyyy/M/dd",
                                                        "yyyy/M/d",
                                                        "M/d/yyyy h/mm/ss",
                                                        "M/d/yyyy h:mm:ss tt",
                                                        "M/d/yyyy",
                                                        "yyyy-MM-dd HH:mm:ss",
                                                        "yyyy/MM/dd HH:mm:ss",
                                                        "yyyy-MM-dd H:mm:ss",
                                                        "yyyy/MM/dd H:mm:ss"
                                                        };
                        try
                        {
                            // A date that matches one of the patterns is stored as yyyy-MM-dd. Any
                            // other text is kept as it is, because QueryFromDB and
                            // PlayTimer_TickSub compare and parse that form.
                            dailyTaskModel.Date = DateTime.ParseExact(dataRow.ItemArray[0].ToString(), formatArray, culture, System.Globalization.DateTimeStyles.AllowInnerWhite).ToString("yyyy-MM-dd");
                        }
                        catch
                        {
                            dailyTaskModel.Date = dataRow.ItemArray[0].ToString();
                        }
                        try
                        {
                            // Every pattern includes a year, so a plain time cell such as "10:00"
                            // fails ParseExact and is kept as typed. Cells read as full date-time
                            // text become HH:mm. PlayTimer_TickSub can only schedule start and end
                            // values in the two-digit HH:mm form.
                            dailyTaskModel.StartTime = DateTime.ParseExact(dataRow.ItemArray[1].ToString(), formatArray, culture, System.Globalization.DateTimeStyles.AllowInnerWhite).ToString("HH:mm");
                        }
                        catch
                        {
                            dailyTaskModel.StartTime = dataRow.ItemArray[1].ToString();
                        }
                        try
                        {
                            dailyTaskModel.EndTime = DateTime.ParseExact(dataRow.ItemArray[2].ToString(), formatArray, culture, System.Globalization.DateTimeStyles.AllowInnerWhite).ToString("HH:mm");
                        }
                        catch
                        {
                            dailyTaskModel.EndTime = dataRow.ItemArray[2].ToString();
                        }
                        dailyTaskModel.Title = dataRow.ItemArray[3].ToString();
                        dailyTaskModel.Location = dataRow.ItemArray[4].ToString();
                        dailyTaskModel.Status = "运行";
                        dailyTaskModels.Add(dailyTaskModel);
                    }
                }

                return dailyTaskModels;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Writes a one-row sample sheet, built by GenerateData, to the chosen .xlsx file as
        /// MySheet with a header row. Errors go only to the console, so a failed export shows no
        /// message.
        /// </summary>
        private void expBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveFiledlg = new Microsoft.Win32.SaveFileDialog();
                saveFiledlg.Title = "保存导出文件";
                saveFiledlg.FileName = "导出模板";
                saveFiledlg.Filter = "模板文件|*.xlsx;";
                bool? result = saveFiledlg.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    using (ExcelHelper helper = new ExcelHelper(saveFiledlg.FileName))
                    {
                        //The data to be exported into Excel  
                        DataTable table = this.GenerateData();

                        int rows = helper.DataTableToExcel(table, "MySheet", true);
                        if (rows > 0)
                        {
                            Console.WriteLine("Number of imported data is {0} ", rows);
                        }
                    }

                    MessageBox.Show("模板导出成功");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the template table. Its column order matches the positions ReadExcel reads. The
        /// sample uses today's date and start and end times as HH:mm text, the form the scheduler
        /// can parse.
        /// </summary>
        private DataTable GenerateData()
        {
            DataTable table = new DataTable() { Columns = { "日期", "开始时间", "结束时间", "名称", "地点" } };

            DataRow row = table.NewRow();
            row["日期"] = DateTime.Now.ToString("yyyy-MM-dd");
            row["开始时间"] = "10:00";
            row["结束时间"] = "11:30";
            row["名称"] = "《葫芦娃》";
            row["地点"] = "6号厅";
            table.Rows.Add(row);

            return table;
        }

        /// <summary>
        /// Copies the selected row, or every row in select-all mode, to the clipboard as indented
        /// JSON. pasteBtn_Click reads that JSON back.
        /// </summary>
        private void copyBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<DailyTaskModel> objs = new List<DailyTaskModel>();
                if (isSelectAll)
                {
                    objs.AddRange(dailyTaskModels);
                }
                else
                {
                    int index = dataGrid.SelectedIndex;
                    if (index < 0)
                    {
                        MessageBox.Show("请至少选择一行数据进行复制");
                        return;
                    }
                    objs.Add(dailyTaskModels.ElementAt(index));
                }
                Clipboard.SetText(JsonConvert.SerializeObject(objs, Formatting.Indented));
                MessageBox.Show("复制成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Pastes tasks copied by copyBtn_Click into the date shown in datePicker: each one gets a
        /// new Id and that date, and is added to the grid and the table. Clipboard text that is not
        /// a JSON list of tasks throws, and the paste is dropped silently. Insert2DB then replaces
        /// each Id with another GUID before writing, so the grid rows hold the ids that were
        /// stored.
        /// </summary>
        private void pasteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ObservableCollection<DailyTaskModel> models = JsonConvert.DeserializeObject<ObservableCollection<DailyTaskModel>>(Clipboard.GetText());
                if (models != null && models.Count > 0)
                {
                    string dayStr = DateTime.Parse(datePicker.Text).ToString("yyyy-MM-dd");
                    foreach (DailyTaskModel model in models)
                    {
                        model.Id = Guid.NewGuid().ToString();
                        model.Date = dayStr;
                        dailyTaskModels.Add(model);
                        dataGrid.ItemsSource = null;
                        dataGrid.ItemsSource = dailyTaskModels;
                        dataGrid.Items.Refresh();
                    }
                    Insert2DB(models.ToList());
                }
            }
            catch (Exception ex)
            {
            }

        }


        /// <summary>
        /// Sets the status to "运行" (running) for all rows or the selected one and saves it. Only
        /// rows with this status are checked by PlayTimer_Tick. Rebinding clears the selection, so
        /// the selected index is restored at the end.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectIndex = -1;
                if (isSelectAll)
                {
                    foreach (var item in dailyTaskModels)
                    {
                        item.Status = "运行";
                    }
                    updateDB(dailyTaskModels);
                }
                else
                {
                    int index = dataGrid.SelectedIndex;
                    if (index < 0)
                    {
                        MessageBox.Show("请先选择需要运行的数据");
                        return;
                    }
                    selectIndex = index;
                    dailyTaskModels.ElementAt(index).Status = "运行";
                    updateDB(dailyTaskModels.ElementAt(index));
                }
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = dailyTaskModels;
                dataGrid.Items.Refresh();
                if (selectIndex > -1)
                {
                    dataGrid.SelectedIndex = selectIndex;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same flow as the run button but with "停止" (stopped), which takes the rows out of
        /// PlayTimer_Tick's checks.
        /// </summary>
        private void stopBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectIndex = -1;
                if (isSelectAll)
                {
                    foreach (var item in dailyTaskModels)
                    {
                        item.Status = "停止";
                    }
                    updateDB(dailyTaskModels);
                }
                else
                {
                    int index = dataGrid.SelectedIndex;
                    if (index < 0)
                    {
                        MessageBox.Show("请先选择需要停止的数据");
                        return;
                    }
                    selectIndex = index;
                    dailyTaskModels.ElementAt(index).Status = "停止";
                    updateDB(dailyTaskModels.ElementAt(index));
                }
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = dailyTaskModels;
                dataGrid.Items.Refresh();
                if (selectIndex > -1)
                {
                    dataGrid.SelectedIndex = selectIndex;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Saves every row in the collection, one update per Id.
        /// </summary>
        private void updateDB(ObservableCollection<DailyTaskModel> dailyTaskModels)
        {
            foreach (DailyTaskModel dailyTaskModel in dailyTaskModels)
            {
                updateDB(dailyTaskModel);
            }
        }

        /// <summary>
        /// Rewrites every editable column of the row whose id equals the model's Id. Null fields
        /// are stored as empty strings, so a task with no broadcasts is saved with detail ''.
        /// </summary>
        private void updateDB(DailyTaskModel dailyTaskModel)
        {
            string[] cols = { "day", "start", "end", "title", "location", "status", "detail" };
            string[] colsvalues = { dailyTaskModel.Date ?? "", dailyTaskModel.StartTime ?? "", dailyTaskModel.EndTime ?? "", dailyTaskModel.Title ?? "", dailyTaskModel.Location ?? "", dailyTaskModel.Status ?? "", dailyTaskModel.detail ?? "" };
            SqLiteFactory.GetInstance().UpdateValues("day_task", cols, colsvalues, "id", dailyTaskModel.Id ?? "", "=");
        }

        /// <summary>
        /// Opens the editor on the selected row. On OK, it rebinds the grid, restores the selection
        /// and saves the window's dailyTaskModel by its Id. Cancel leaves everything unchanged.
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DailyTaskModel dataBean = dataGrid.SelectedItem as DailyTaskModel;
                int index = dataGrid.SelectedIndex;
                DailyTaskWindow2 dailyTaskWindow = new DailyTaskWindow2(dataBean);
                if (dailyTaskWindow.ShowDialog() != true)
                {
                    return;
                }
                DailyTaskModel dailyTaskModel = dailyTaskWindow.dailyTaskModel;

                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = dailyTaskModels;
                dataGrid.Items.Refresh();
                dataGrid.SelectedIndex = index;
                updateDB(dailyTaskModel);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Keeps a single check mark on the selected row, leaves select-all mode and shows that
        /// row's broadcasts. Rebinding ItemsSource clears the selection and raises this handler
        /// with SelectedItem null. In that case the check marks are cleared, then model.Check
        /// throws inside the try, and isSelectAll and the broadcast grid stay as they were.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                foreach (var item in dailyTaskModels)
                {
                    item.Check = "";
                }
                DailyTaskModel model = dataGrid.SelectedItem as DailyTaskModel;
                model.Check = "✓";
                dataGrid.Items.Refresh();
                isSelectAll = false;

                ShowBoardcast(model);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// An empty detail deserializes to null, which is replaced by an empty collection so the
        /// broadcast grid always has a list to edit.
        /// </summary>
        private void ShowBoardcast(DailyTaskModel dd)
        {
            string detail = dd.detail ?? "";
            boardcastTaskModels = JsonConvert.DeserializeObject<ObservableCollection<sing_broadcast.Model.BoardcastTaskModel>>(detail) ?? new ObservableCollection<sing_broadcast.Model.BoardcastTaskModel>();
            BoardcastGrid.ItemsSource = null;
            BoardcastGrid.ItemsSource = boardcastTaskModels;
            BoardcastGrid.Items.Refresh();
        }

        /// <summary>
        /// Page_Loaded can fire each time the page is shown. This flag makes the first load, the
        /// initial query and timer creation happen once.
        /// </summary>
        bool isFirstLoad = true;
        //上次检查的分钟
        int lastMinute = -1;
        /// <summary>
        /// First load only: shows the picked date's tasks and starts the one-second PlayTimer_Tick.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    ShowTask();
                    if (this.mDataTimer == null)
                    {
                        this.mDataTimer = new DispatcherTimer();
                        this.mDataTimer.Tick += new EventHandler(this.PlayTimer_Tick);
                        this.mDataTimer.Interval = TimeSpan.FromSeconds(1.0);
                        this.mDataTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Once per new minute, loads today's tasks and lets PlayTimer_TickSub fire any broadcast
        /// that falls in the current minute for tasks marked running. Comparing only the minute
        /// number is enough because every minute in between changes lastMinute; work done at 10:05
        /// stores 5, and the next run is at 10:06.
        /// </summary>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                DateTime curr = DateTime.Now;
                // The timer ticks every second, but only the first tick of each minute does any
                // work, so a second 0 skipped by timer drift does not lose the minute. Together
                // with the under-60-second window in PlayTimer_TickSub, this checks each broadcast
                // time against the clock once per minute instead of sixty times.
                if (curr.Minute == lastMinute)
                {
                    return;
                }
                lastMinute = curr.Minute;
                bool needRefresh = false;
                //检查当天的事件，不论界面显示的是哪一天
                var shownModels = dailyTaskModels;
                // QueryFromDB overwrites dailyTaskModels, so the shown list is saved and put back.
                // The scheduler always checks today while the grid keeps showing whatever date the
                // user picked.
                QueryFromDB(curr.ToString("yyyy-MM-dd"));
                var todayModels = dailyTaskModels;
                dailyTaskModels = shownModels;
                foreach (var item in todayModels)
                {
                    if ("运行".Equals(item.Status))
                    {
                        if (PlayTimer_TickSub(item, curr))
                        {
                            needRefresh = true;
                        }
                    }
                }
                // The grid is rebuilt only when at least one broadcast actually played this
                // minute.
                if (needRefresh)
                {
                    dataGrid.ItemsSource = null;
                    dataGrid.ItemsSource = dailyTaskModels;
                    dataGrid.Items.Refresh();
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Returns true if one broadcast of this task was due in the current minute and was
        /// started. An empty date means today. Start and end must be exact yyyy-MM-dd HH:mm; any
        /// parse error, or a detail that is null or empty and so gives no list, returns false
        /// through the catch.
        /// </summary>
        private bool PlayTimer_TickSub(DailyTaskModel dailyTaskModel, DateTime cur)
        {
            try
            {
                string day = dailyTaskModel.Date;
                if (string.IsNullOrWhiteSpace(dailyTaskModel.Date))
                {
                    day = cur.ToString("yyyy-MM-dd");
                }
                string starttime = day + " " + dailyTaskModel.StartTime;
                string endtime = day + " " + dailyTaskModel.EndTime;
                DateTime dt1 = DateTime.ParseExact(starttime, "yyyy-MM-dd HH:mm", null);
                DateTime dt2 = DateTime.ParseExact(endtime, "yyyy-MM-dd HH:mm", null);
                bool isUpdate = false;

                // detail is deserialized afresh on every call, so the entries played here are
                // separate from the boardcastTaskModels list shown in the broadcast grid.
                ObservableCollection<sing_broadcast.Model.BoardcastTaskModel> boardcastTaskModels = JsonConvert.DeserializeObject<ObservableCollection<sing_broadcast.Model.BoardcastTaskModel>>(dailyTaskModel.detail);
                foreach (sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel in boardcastTaskModels)
                {
                    DateTime boardcastTime = DateTime.MinValue;
                    // VoiceBackground picks the anchor and direction: "开始前" is before start, "开始后"
                    // after start, "结束前" before end and "结束后" after end, each offset by Interval
                    // minutes. With start 10:00, "开始前" and Interval 5, the broadcast time is
                    // 09:55. Any other value leaves MinValue, which is never due.
                    if ("开始前".Equals(boardcastTaskModel.VoiceInfo.VoiceBackground))
                    {
                        boardcastTime = dt1.AddMinutes(-boardcastTaskModel.ExecutePlanInfo.Interval);
                    }
                    else if ("开始后".Equals(boardcastTaskModel.VoiceInfo.VoiceBackground))
                    {
                        boardcastTime = dt1.AddMinutes(boardcastTaskModel.ExecutePlanInfo.Interval);
                    }
                    else if ("结束前".Equals(boardcastTaskModel.VoiceInfo.VoiceBackground))
                    {
                        boardcastTime = dt2.AddMinutes(-boardcastTaskModel.ExecutePlanInfo.Interval);
                    }
                    else if ("结束后".Equals(boardcastTaskModel.VoiceInfo.VoiceBackground))
                    {
                        boardcastTime = dt2.AddMinutes(boardcastTaskModel.ExecutePlanInfo.Interval);
                    }
                    // Due when the clock is more than 0 and less than 60 seconds past the
                    // broadcast time. At 09:55:00.4 the gap is 0.4 s and the entry plays; at
                    // 09:56:00.2 it is 60.2 s and it does not. Only the first due entry of a task
                    // plays in a given minute, because of the break.
                    TimeSpan ss = cur.Subtract(boardcastTime);
                    if (ss.TotalSeconds < (60))
                    {
                        if (ss.TotalSeconds > 0)
                        {
                            PlayTask(dailyTaskModel, boardcastTaskModel);
                            isUpdate = true;
                            break;
                        }
                    }
                }
                return isUpdate;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Skips entries marked IsEnding. Otherwise it synthesizes the text into a wav file, plays
        /// it and marks the entry as playing. The entry is the copy made in PlayTimer_TickSub, so
        /// the status set here is not written to detail. Any failure is swallowed.
        /// </summary>
        private void PlayTask(DailyTaskModel dailyTaskModel, sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel)
        {
            try
            {
                Console.WriteLine("PlayTask--------------------");
                if (boardcastTaskModel.IsEnding)
                {
                    return;
                }
                //呈现语音，并生成播放文件
                GenerateToneFile(dailyTaskModel, boardcastTaskModel);

                PlayToneTask(boardcastTaskModel);

                boardcastTaskModel.Status = sing_broadcast.Model.MusicStatusEnum.Play;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the speech parameters from the entry's voice settings and stores the resulting
        /// file path in TonePath. int.Parse throws on a non-numeric speed or tone, and PlayTask's
        /// catch then ends the broadcast.
        /// </summary>
        private void GenerateToneFile(DailyTaskModel dailyTaskModel, sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel)
        {

            //生成对应的uuid（根据定时任务和播音任务生成wav）
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter();
            paramter.Voice_name = boardcastTaskModel.VoiceInfo.VoicePersonId;
            paramter.Speed = int.Parse(boardcastTaskModel.VoiceInfo.VoiceSpeed);
            paramter.Volume = 100;
            paramter.Pitch = int.Parse(boardcastTaskModel.VoiceInfo.VoiceTone);
            int totalVolume = 100;
            string tts_text = boardcastTaskModel.Text;
            // Voices whose id starts with this prefix take the pause marks in the (pNNN) form:
            // "[1秒]" becomes "(p1000)" and "[0.5秒]" becomes "(p500)".
            if (paramter.Voice_name.StartsWith("WebTTSWS_"))
            {
                tts_text = tts_text.Replace("[1秒]", "(p1000)").Replace("[0.5秒]", "(p500)");
            }
            // Fills the placeholders from the task. With title "Hall A" and start "10:00", "[名称]
            // at [开始时间]" becomes "Hall A at 10:00". String.Replace with a null replacement removes
            // the placeholder, so a missing title or location simply disappears from the text.
            tts_text = tts_text.Replace("[名称]", dailyTaskModel.Title).Replace("[地点]", dailyTaskModel.Location).Replace("[开始时间]", dailyTaskModel.StartTime).Replace("[结束时间]", dailyTaskModel.EndTime);

            paramter.Ptext = tts_text;
            string bgFileName = null;
            // No background file. The volumes 100 and 40 go to the background mix properties, and
            // totalVolume 100 leaves out the volume boost in doDub. If doDub returns null on
            // failure, TonePath becomes null.
            string filePath = doDub(paramter, 100, 40, bgFileName, totalVolume);
            boardcastTaskModel.TonePath = filePath;
        }

        /// <summary>
        /// Synthesizes the text, mixes it with the optional background and copies the result to a
        /// uniquely named wav under the temp folder of the common application-data directory. It
        /// records that file in the works table and returns its path. Any exception returns null.
        /// </summary>
        private string doDub(KDXFText2SoundParamter fyrParam, int bgVolume, int bgVolume2, string bgFileName, int totalVolume)
        {
            try
            {
                // A fresh parameter object copies the caller's voice settings and adds fixed
                // synthesis settings: Rdn 2, a 16000 Hz sample rate and gb2312 text encoding.
                KDXFText2SoundParamter paramter = new KDXFText2SoundParamter();
                paramter.Pitch = fyrParam.Pitch;
                paramter.Rdn = 2;
                paramter.Speed = fyrParam.Speed;
                paramter.Sample_rate = 16000;
                paramter.Text_encoding = "gb2312";
                paramter.Voice_name = fyrParam.Voice_name;
                paramter.Volume = fyrParam.Volume;
                paramter.Ptext = fyrParam.Ptext;
                string wavPath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "tts_sample.wav");
                Text2Sound t2s = new Text2Sound();
                paramter.setAllPart(fyrParam.getAllPart());
                t2s.DoText2Sound(paramter);
                MixProperties voiceMixP = new MixProperties();
                voiceMixP.FileName = wavPath;
                //设置音量
                voiceMixP.Volume = fyrParam.Volume;
                MixProperties backGroundMixP = new MixProperties();
                backGroundMixP.FileName = bgFileName;
                //设置音量
                backGroundMixP.Volume = bgVolume;
                backGroundMixP.Volume2 = bgVolume2;

                MixSoundAndBackground mix = new MixSoundAndBackground(voiceMixP, backGroundMixP);
                // OS major version 6 or higher takes doMix; older versions take doMix4XP. Both
                // receive the same parts list.
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    mix.doMix(paramter.getAllPart(), true, false);
                }
                else
                {
                    mix.doMix4XP(paramter.getAllPart(), true, false);
                }
                // The mix output is read from the fixed out.wav, which the next synthesis
                // overwrites. Copying it to a GUID-named file gives each broadcast its own file.
                string fileUUID = System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp", "out" + System.Guid.NewGuid().ToString("N") + ".wav");
                var srcFile = System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "out.wav");
                // Only a totalVolume above 100 boosts the volume, by the factor totalVolume × 4 /
                // 100; 150 gives 6.0. The boosted out1.wav replaces out.wav only if it was
                // created.
                if (totalVolume > 100)
                {
                    var destFile = System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "out1.wav");
                    FFmpegUtil.increaseVolume(srcFile, destFile, totalVolume * 4.0f / 100);
                    if (File.Exists(destFile))
                    {
                        File.Copy(destFile, srcFile, true);
                    }
                }
                // Copy without overwrite; the GUID name keeps the target new. If the temp folder
                // does not exist, the copy throws and doDub returns null.
                File.Copy(srcFile, fileUUID);
                string allPartStr = JsonConvert.SerializeObject(paramter.getAllPart());
                // Short preview of the text: anything longer than 20 characters keeps its first 20
                // and gets "..." appended, so a 30-character text becomes 23 characters.
                string ptext = paramter.Ptext.Length > 20 ? paramter.Ptext.Substring(0, 20) + "..." : paramter.Ptext;
                // Values are positional for the works table; the preview, the serialized parts
                // list and both background volumes go in with the full text.
                SqLiteFactory.GetInstance().InsertValues("works", new string[] { fileUUID, paramter.Voice_name, paramter.Speed.ToString(), paramter.Volume.ToString(), paramter.Pitch.ToString(), paramter.Rdn.ToString(), paramter.Ptext, bgFileName, "机器合成", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString(), "完成", ptext, allPartStr, "", bgVolume.ToString(), bgVolume2.ToString() });
                return fileUUID;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// When playClass is 2, the tone plays on each enabled sound device. Otherwise it plays
        /// through musicPlayer, with Volume 0–100 scaled to 0.0–1.0. Setting curBoardcastTaskModel
        /// and clearing _musicList makes GetNextMusic return null when the tone ends, so OnNext
        /// plays nothing after it.
        /// </summary>
        private void PlayToneTask(sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel)
        {
            if (elteNia.Properties.Settings.Default.playClass == 2)
            {
                PlayToneTaskVoiceCard(boardcastTaskModel);
            }
            else
            {
                string filePath = boardcastTaskModel.TonePath;
                musicPlayer.SetVolume(boardcastTaskModel.Volume / 100.00);

                curBoardcastTaskModel = boardcastTaskModel;
                _currentMusic = null;
                _musicList = null;
                musicPlayer.PlayLocal(filePath);
            }
        }

        /// <summary>
        /// The broadcast whose playback GetNextMusic continues; set by the tone and music play
        /// methods.
        /// </summary>
        private sing_broadcast.Model.BoardcastTaskModel curBoardcastTaskModel = null;
        /// <summary>
        /// Track now playing from _musicList; null means none has been advanced to yet.
        /// </summary>
        private sing_broadcast.Model.AudioModel _currentMusic = null;
        /// <summary>
        /// Set by StopTaskVoiceCard so that Dd_PlaybackStopped does not load the next track after a
        /// manual stop; each new device playback resets it.
        /// </summary>
        bool isHandStop;
        //全声卡方式
        private void PlayToneTaskVoiceCard(sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel)
        {
            // Each enabled device up to DeviceCount gets its own reader and WaveOut, because a
            // reader keeps a single read position. When a tone entry has no WaveOuts, the default
            // disables device 0 and enables devices 1 to 9; the music default enables all ten.
            isHandStop = false;
            if (waveOuts == null)
            {
                waveOuts = new List<NAudio.Wave.WaveOut>(10);
            }
            string filePath = boardcastTaskModel.TonePath;
            //可用声卡数
            int deviceCount = NAudio.Wave.WaveOut.DeviceCount;
            if (boardcastTaskModel.WaveOuts == null)
            {
                boardcastTaskModel.WaveOuts = new bool[] { false, true, true, true, true, true, true, true, true, true };
            }
            for (int deviceId = 0; deviceId < deviceCount; deviceId++)
            {
                if (boardcastTaskModel.WaveOuts[deviceId])
                {
                    NAudio.Wave.MediaFoundationReader mediaFoundationReader = new NAudio.Wave.MediaFoundationReader(filePath);
                    //创建WaveOut
                    NAudio.Wave.WaveOut waveOut = new NAudio.Wave.WaveOut();
                    //设置声卡，默认为0
                    waveOut.DeviceNumber = deviceId;
                    waveOut.Volume = boardcastTaskModel.Volume / 100.0f;
                    //绑定音频流
                    waveOut.Init(mediaFoundationReader);
                    //播放
                    waveOut.Play();
                    waveOuts.Add(waveOut);
                    //放完或停止后释放声卡与文件
                    waveOut.PlaybackStopped += (s, e) =>
                    {
                        waveOuts.Remove(waveOut);
                        waveOut.Dispose();
                        mediaFoundationReader.Dispose();
                    };
                }
            }
        }

        /// <summary>
        /// Tracks of the broadcast being played; GetNextMusic moves through it using _currentMusic.
        /// </summary>
        List<sing_broadcast.Model.AudioModel> _musicList = new List<sing_broadcast.Model.AudioModel>();
        /// <summary>
        /// Starts a music broadcast on every enabled device using the first track's local path. The
        /// shared fields are set first so GetNextMusic can continue the list. Each WaveOut stays in
        /// waveOuts, and Dd_PlaybackStopped reloads it with the next track. An empty music list
        /// makes First() throw.
        /// </summary>
        private void PlayMusicTaskVoiceCard(sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel)
        {
            isHandStop = false;
            curBoardcastTaskModel = boardcastTaskModel;
            _currentMusic = null;
            _musicList = boardcastTaskModel.Music.musicList;

            if (waveOuts == null)
            {
                waveOuts = new List<NAudio.Wave.WaveOut>(10);
            }
            sing_broadcast.Model.AudioModel music = boardcastTaskModel.Music.musicList.First();
            string filePath = music.path;
            //可用声卡数
            int deviceCount = NAudio.Wave.WaveOut.DeviceCount;
            if (boardcastTaskModel.WaveOuts == null)
            {
                boardcastTaskModel.WaveOuts = new bool[] { true, true, true, true, true, true, true, true, true, true };
            }
            for (int deviceId = 0; deviceId < deviceCount; deviceId++)
            {
                if (boardcastTaskModel.WaveOuts[deviceId])
                {
                    NAudio.Wave.MediaFoundationReader mediaFoundationReader = new NAudio.Wave.MediaFoundationReader(filePath);
                    //创建WaveOut
                    NAudio.Wave.WaveOut waveOut = new NAudio.Wave.WaveOut();
                    //设置声卡，默认为0
                    waveOut.DeviceNumber = deviceId;
                    waveOut.Volume = boardcastTaskModel.Volume / 100.0f;
                    //绑定音频流
                    waveOut.Init(mediaFoundationReader);
                    //播放
                    waveOut.Play();
                    waveOut.PlaybackStopped += Dd_PlaybackStopped;
                    waveOuts.Add(waveOut);
                }
            }
        }

        /// <summary>
        /// Runs when a music WaveOut stops. It returns on a manual stop or when there is no next
        /// track. Otherwise it loads the next track's local path into the same WaveOut and plays
        /// it.
        /// </summary>
        private void Dd_PlaybackStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            try
            {
                if (isHandStop)
                {
                    return;
                }
                _currentMusic = GetNextMusic();
                if (_currentMusic == null)
                {
                    return;
                }

                NAudio.Wave.MediaFoundationReader mediaFoundationReader = new NAudio.Wave.MediaFoundationReader(_currentMusic.path);
                (sender as NAudio.Wave.WaveOut).Init(mediaFoundationReader);
                (sender as NAudio.Wave.WaveOut).Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Device outputs that are still active; StopTaskVoiceCard stops all of them.
        /// </summary>
        private List<NAudio.Wave.WaveOut> waveOuts;

        /// <summary>
        /// isHandStop is set before stopping, so the stop events do not chain to the next track.
        /// Every active WaveOut is stopped, whichever broadcast is passed in.
        /// </summary>
        private void StopTaskVoiceCard(sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel)
        {
            isHandStop = true;
            if (waveOuts == null)
            {
                return;
            }
            foreach (var item in waveOuts)
            {
                item.Stop();
            }
        }
        /// <summary>
        /// Shared player from the constructor, used whenever playClass is not 2.
        /// </summary>
        CMediaPlayer musicPlayer;
        /// <summary>
        /// Plays a music broadcast. With playClass 2 it goes to the sound devices; otherwise
        /// musicPlayer plays the first track, local by path or remote by url, and OnNext continues
        /// with the following tracks.
        /// </summary>
        private void PlayMusicTask(sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel)
        {
            if (elteNia.Properties.Settings.Default.playClass == 2)
            {
                PlayMusicTaskVoiceCard(boardcastTaskModel);
            }
            else
            {

                musicPlayer.SetVolume(boardcastTaskModel.Volume / 100.00);

                curBoardcastTaskModel = boardcastTaskModel;
                _currentMusic = null;
                _musicList = boardcastTaskModel.Music.musicList;
                var fm = curBoardcastTaskModel.Music.musicList.First();

                if ("0".Equals(fm.type))
                {
                    musicPlayer.PlayLocal(fm.path);
                }
                else
                {
                    musicPlayer.PlayRemote(fm.url, fm.name);
                }
            }
        }

        /// <summary>
        /// Stops playback in the active mode. Only the musicPlayer path sets the entry's status to
        /// Stop.
        /// </summary>
        private void StopTask(sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel, DateTime now)
        {
            if (elteNia.Properties.Settings.Default.playClass == 2)
            {
                StopTaskVoiceCard(boardcastTaskModel);
            }
            else
            {
                musicPlayer.Stop();
                boardcastTaskModel.Status = sing_broadcast.Model.MusicStatusEnum.Stop;
            }

        }
        /// <summary>
        /// Returns the time table read from TimeTablet.json when it has at least one entry.
        /// Otherwise it builds a default table of three entries, two with fixed start and end dates
        /// and one without, and selects index 0.
        /// </summary>
        private TimeTablet ReadTimeTablet()
        {
            //读取json文件
            TimeTablet tab = JsonConvert.DeserializeObject<TimeTablet>(JsonFileHelper.Read(Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "TimeTablet.json")));
            if (tab != null && tab.li.Count > 0)
            {
                return tab;
            }
            TimeTablet timeTablet = new TimeTablet();
            ObservableCollection<TimeTabletDetail> details = new ObservableCollection<TimeTabletDetail>();
            TimeTabletDetail timeTabletDetail = new TimeTabletDetail();
            timeTabletDetail.Id = "001";
            timeTabletDetail.Title = "夏季作息时间";
            timeTabletDetail.start = new DateTime(2023, 5, 1);
            timeTabletDetail.end = new DateTime(2023, 9, 30);
            details.Add(timeTabletDetail);
            TimeTabletDetail timeTabletDetail2 = new TimeTabletDetail();
            timeTabletDetail2.Id = "002";
            timeTabletDetail2.Title = "冬季季作息时间";
            timeTabletDetail2.start = new DateTime(2023, 10, 1);
            timeTabletDetail2.end = new DateTime(2024, 4, 30);
            details.Add(timeTabletDetail2);
            TimeTabletDetail timeTabletDetail3 = new TimeTabletDetail();
            timeTabletDetail3.Id = "003";
            timeTabletDetail3.Title = "考试时间表";
            details.Add(timeTabletDetail3);
            timeTablet.index = 0;
            timeTablet.li = details;
            return timeTablet;
        }

        /// <summary>
        /// After confirmation, removes the entry at index and moves index back by one. With 3
        /// entries and index 2, the third is removed and index becomes 1.
        /// </summary>
        private void DeleteTimeTableBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("是否确认删除", "请确认", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {

                    timeTablet.li.RemoveAt(timeTablet.index);
                    timeTablet.index -= 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When the dialog returns OK with a non-blank name, a new entry with that title is
        /// appended and index is increased by one.
        /// </summary>
        private void AddTimeTabletBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddTimeTabletWindow add = new AddTimeTabletWindow("");
                bool? result = add.ShowDialog();
                if (result == true)
                {
                    if (!string.IsNullOrWhiteSpace(add.name))
                    {
                        TimeTabletDetail timeTabletDetail = new TimeTabletDetail();
                        timeTabletDetail.Title = add.name;
                        timeTablet.li.Add(timeTabletDetail);
                        timeTablet.index += 1;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the picked date one day back or forward, depending on the button's ToolTip, and
        /// reloads the grid. The picker text must have the form yyyy年M月d日; anything else throws and
        /// is ignored.
        /// </summary>
        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object tip = (sender as Button).ToolTip;
                DateTime last = DateTime.ParseExact(datePicker.Text, "yyyy年M月d日", null);
                if ("前一天".Equals(tip))
                {
                    last = last.AddDays(-1);
                }
                else if ("后一天".Equals(tip))
                {
                    last = last.AddDays(1);
                }
                datePicker.Text = last.ToString("yyyy年M月d日");
                ShowTask();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reloads the grid whenever a new date is picked.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ShowTask();
            }
            catch
            {
            }
        }

        private void AddPlayBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DeletePlayBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void UpdatePlayBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Appends a new broadcast entry, built in the broadcast editor, to the detail list of
        /// every row in select-all mode, or of the selected row. The rows are saved and the grid
        /// rebuilt, with the selection restored. Cancelling the editor changes nothing.
        /// </summary>
        private void AddPlayBtn_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectIndex = -1;
                string[] ids = new string[dailyTaskModels.Count];
                if (isSelectAll)
                {
                    int i = 0;
                    foreach (var item in dailyTaskModels)
                    {
                        ids[i] = item.Id;
                        i++;
                    }
                }
                else
                {
                    int index = dataGrid.SelectedIndex;
                    if (index < 0)
                    {
                        MessageBox.Show("请先选择需要添加播报策略的数据");
                        return;
                    }
                    selectIndex = index;
                    ids[0] = dailyTaskModels.ElementAt(selectIndex).Id;
                }
                AddNewVoiceTaskWindow2 addNewVoiceTaskWindow = new AddNewVoiceTaskWindow2(null);
                var boardcasetResult = addNewVoiceTaskWindow.ShowDialog();
                if (!boardcasetResult.Value)
                {
                    return;
                }
                var boardcasetTask = (addNewVoiceTaskWindow.DataContext as AddNewVoiceTaskWindowVM2).Value;
                string json = JsonConvert.SerializeObject(boardcasetTask);
                if (isSelectAll)
                {
                    foreach (var item in dailyTaskModels)
                    {
                        // The same entry object is appended to every row, but each row serializes
                        // its own JSON, so the stored lists are independent of one another.
                        item.detail = getDetail(item, boardcasetTask);
                    }
                    updateDB(dailyTaskModels);
                }
                else
                {
                    int index = dataGrid.SelectedIndex;
                    dailyTaskModels.ElementAt(index).detail = getDetail(dailyTaskModels.ElementAt(index), boardcasetTask);
                    updateDB(dailyTaskModels.ElementAt(index));
                }
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = dailyTaskModels;
                dataGrid.Items.Refresh();
                if (selectIndex > -1)
                {
                    dataGrid.SelectedIndex = selectIndex;
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Returns the task's broadcast list with boardcastTask appended, as JSON. A blank detail
        /// starts a new list, so a task with 2 entries ends up with 3 and an empty one with 1.
        /// </summary>
        private string getDetail(DailyTaskModel dailyTaskModel, sing_broadcast.Model.BoardcastTaskModel boardcastTask)
        {
            List<sing_broadcast.Model.BoardcastTaskModel> boardcastTaskModels = new List<sing_broadcast.Model.BoardcastTaskModel>();
            if (!string.IsNullOrWhiteSpace(dailyTaskModel.detail))
            {
                boardcastTaskModels = JsonConvert.DeserializeObject<List<sing_broadcast.Model.BoardcastTaskModel>>(dailyTaskModel.detail);
            }
            boardcastTaskModels.Add(boardcastTask);
            return JsonConvert.SerializeObject(boardcastTaskModels);
        }

        /// <summary>
        /// Edits the broadcast selected in the grid for the selected task. After the editor returns
        /// OK, the grid is rebound with its selection restored, and boardcastTaskModels is saved as
        /// that task's detail. The Value read from the window is not put into the list; the saved
        /// JSON is the list as it stands after the dialog.
        /// </summary>
        private void BoardcastGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DailyTaskModel dataBean = dataGrid.SelectedItem as DailyTaskModel;
                if (dataBean == null)
                {
                    MessageBox.Show("请先选择计划");
                    return;
                }
                sing_broadcast.Model.BoardcastTaskModel boardcastTaskModel = BoardcastGrid.SelectedItem as sing_broadcast.Model.BoardcastTaskModel;
                int index = BoardcastGrid.SelectedIndex;
                AddNewVoiceTaskWindow2 addNewVoiceTaskWindow = new AddNewVoiceTaskWindow2(boardcastTaskModel);
                #region
                var boardcasetResult = addNewVoiceTaskWindow.ShowDialog();
                if (!boardcasetResult.Value)
                {
                    return;
                }
                var boardcasetTask = (addNewVoiceTaskWindow.DataContext as AddNewVoiceTaskWindowVM2).Value;
                #endregion
                BoardcastGrid.ItemsSource = null;
                BoardcastGrid.ItemsSource = boardcastTaskModels;
                BoardcastGrid.Items.Refresh();
                BoardcastGrid.SelectedIndex = index;

                string json = JsonConvert.SerializeObject(boardcastTaskModels);
                dataBean.detail = json;
                updateDB(dataBean);
            }
            catch
            {
            }
        }

        private void BoardcastGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Removes the selected broadcast from the shown list and saves the remaining list as the
        /// selected task's detail. With no broadcast selected, RemoveAt(-1) throws and nothing is
        /// changed.
        /// </summary>
        private void delPlayBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DailyTaskModel dataBean = dataGrid.SelectedItem as DailyTaskModel;
                if (dataBean == null)
                {
                    MessageBox.Show("请先选择计划");
                    return;
                }
                boardcastTaskModels.RemoveAt(BoardcastGrid.SelectedIndex);
                BoardcastGrid.ItemsSource = null;
                BoardcastGrid.ItemsSource = boardcastTaskModels;
                BoardcastGrid.Items.Refresh();
                string json = JsonConvert.SerializeObject(boardcastTaskModels);
                dataBean.detail = json;
                updateDB(dataBean);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Row headers count from 1, while GetIndex counts from 0. The event also fires when a row
        /// container is reused, so the numbers keep matching positions while scrolling.
        /// </summary>
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }
    }
}
