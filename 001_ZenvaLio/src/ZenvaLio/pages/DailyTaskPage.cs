/*
 * Keeps the broadcast task list for the selected timetable, shows it in a data grid, and plays
 * each task's tone or music between its start and end second on the allowed weekdays. A one-second
 * DispatcherTimer walks the list and calls PlayTask or StopTaskTimer, while the run and stop
 * buttons do the same at once for one selected row. Playback goes either through one WPF
 * MediaPlayer, with .mp4 items shown in VideoPlayWindow, or, when Settings.Default.playClass is 2,
 * through one NAudio WaveOut per enabled sound device. Both paths share curBoardcastTaskModel,
 * _musicList and _currentMusic, which GetNextMusic reads to choose the following track. Each list
 * edit is written back by SaveCurrentList to a JSON file named from the selected timetable's
 * Title.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using sing_broadcast.Model;
using sing_broadcast.Util;
using elteNia;
using elteNia.Properties;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using Aliyun.OSS.Samples;
using ZenvaLio.util;
using ZenvaLio.model;
using NAudio.Wave;
using ZenvaLio.windows;
using System.Globalization;

namespace ZenvaLio.pages
{
    /// <summary>
    /// DailyTaskPage.xaml 的交互逻辑
    /// </summary>
    public partial class DailyTaskPage : Page
    {
        /// <summary>
        /// Task list of the current timetable; it is at once the grid's ItemsSource, what the timer
        /// scans and what SaveCurrentList writes. When the collection is replaced (import,
        /// timetable switch), the grid must be rebound, which is why handlers set ItemsSource to
        /// null and back.
        /// </summary>
        ObservableCollection<BoardcastTaskModel> li;

        /// <summary>
        /// Holds the timetable entries and the selected index; the selected entry's Title forms the
        /// default task file name in ReadMusicList and SaveCurrentList.
        /// </summary>
        private TimeTablet timeTablet;
        /// <summary>
        /// Set by AllBtn_Click and cleared by dataGrid_SelectionChanged; while true, delete, copy,
        /// run and stop act on every row instead of the selected one.
        /// </summary>
        private bool isSelectAll=false;
        /// <summary>
        /// Created once in Init with a one-second interval and drives PlayTimer_Tick.
        /// </summary>
        DispatcherTimer mDataTimer;
        /// <summary>
        /// Used whenever playClass is not 2; its MediaEnded event is what chains one track to the
        /// next.
        /// </summary>
        MediaPlayer musicPlayer;
        /// <summary>
        /// Track list of the task being played, indexed by GetNextMusic; PlayToneTask sets it to
        /// null because a tone has no list.
        /// </summary>
        List<AudioModel> _musicList = new List<AudioModel>();
        /// <summary>
        /// Live WaveOut devices, created lazily by the voice-card methods; StopTaskVoiceCardHand
        /// stops everything in it and the stop handlers remove entries as devices are released.
        /// </summary>
        List<WaveOut> waveOuts;
        //各声卡正在播放的曲目与读取器
        Dictionary<WaveOut, AudioModel> waveOutMusics = new Dictionary<WaveOut, AudioModel>();
        /// <summary>
        /// Keeping the reader per device lets Dd_PlaybackStopped dispose exactly the file that
        /// device finished before opening the next one.
        /// </summary>
        Dictionary<WaveOut, MediaFoundationReader> waveOutReaders = new Dictionary<WaveOut, MediaFoundationReader>();

        /// <summary>
        /// Task most recently started through PlayToneTask or the music paths; GetNextMusic reads
        /// its IsTone flag, playOrder and IsPlayLoop.
        /// </summary>
        BoardcastTaskModel curBoardcastTaskModel;


        /// <summary>
        /// Track currently playing on the MediaPlayer path; GetNextMusic locates it in _musicList
        /// to find the successor.
        /// </summary>
        AudioModel _currentMusic;
        /// <summary>
        /// Set by StopTaskTimer for a music task that must play to completion; the next
        /// GetNextMusic call clears it and returns null, so the current track finishes but nothing
        /// follows. PlayMusicTask resets it.
        /// </summary>
        bool IsDelayStop=false;
        /// <summary>
        /// When true, Dd_PlaybackStopped does not chain to another track and the device is
        /// released. Set by the hand stop and by timer stops of play-complete tasks; cleared when a
        /// voice-card task starts.
        /// </summary>
        bool isHandStop=false;
        //上次计时检查到的当天秒数
        int lastSec = -1;
        /// <summary>
        /// Timer ticks are dispatched on the UI thread, so the first PlayTimer_Tick cannot run
        /// before this constructor has finished and musicPlayer exists.
        /// </summary>
        public DailyTaskPage()
        {
            // Setting DailyTaskCBox.SelectedIndex inside Init raises ComboBox_SelectionChanged,
            // which is where li is first loaded from the timetable's task file.
            InitializeComponent();
            Init();
            musicPlayer = new MediaPlayer();
            musicPlayer.MediaEnded += MusicPlayer_MediaEnded;
            musicPlayer.MediaFailed += MusicPlayer_MediaFailed;
            musicPlayer.MediaOpened += MusicPlayer_MediaOpened;

        }
        /// <summary>
        /// Closing the video window is treated as the end of that item, so the sequence continues
        /// through the same path as an audio track ending.
        /// </summary>
        void VideoPlayWindow_Closed(object sender, EventArgs e)
        {
            MusicPlayer_MediaEnded(sender, e);
        }
        /// <summary>
        /// Only logs; LogUtil.WriteLog receives a new Exception whose message names the event, used
        /// as a marker entry.
        /// </summary>
        private void MusicPlayer_MediaOpened(object sender, EventArgs e)
        {
           
            LogUtil.WriteLog(new Exception("MusicPlayer_MediaOpened"), "");
        }

        /// <summary>
        /// Only logs the failure; nothing here advances to the next track.
        /// </summary>
        private void MusicPlayer_MediaFailed(object sender, ExceptionEventArgs e)
        {
            
            LogUtil.WriteLog(new Exception("MusicPlayer_MediaFailed"), "");
        }


        /// <summary>
        /// Chains playback on the MediaPlayer path: each ended item asks GetNextMusic for the next,
        /// and that item is opened and played here, so the chain runs until GetNextMusic returns
        /// null.
        /// </summary>
        private void MusicPlayer_MediaEnded(object sender, EventArgs e)
        {
            LogUtil.WriteLog(new Exception("MusicPlayer_MediaEnded"), "");
            // GetNextMusic returns null for tone tasks, once after a delayed stop, and past the
            // last track of a non-looping sequential list, which ends the chain here.
            _currentMusic = GetNextMusic();

            if (_currentMusic == null)
            {
                return;
            }

            msgTb.Text = "播放" + _currentMusic.name;
            // Type "0" items play from the local path; any other type opens the url instead.
            if ("0".Equals(_currentMusic.type))
            {
                // .mp4 items bypass musicPlayer: a new VideoPlayWindow plays them, and its Closed
                // event re-enters this handler to move on.
                if (_currentMusic.path.EndsWith(".mp4", StringComparison.CurrentCultureIgnoreCase))
                {
                    VideoPlayWindow video = new VideoPlayWindow();
                    video.Closed += VideoPlayWindow_Closed;
                    video.Show();
                    video.Play(_currentMusic.path);
                    return;
                }
                musicPlayer.Open(new Uri(_currentMusic.path, UriKind.RelativeOrAbsolute));

            }
            else
            {
                musicPlayer.Open(new Uri(_currentMusic.url, UriKind.RelativeOrAbsolute));
            }
            musicPlayer.Play();
        }

        void OnNext()
        {
        }

        /// <summary>
        /// Chooses the next track from _musicList based on _currentMusic. Sequential order ("顺序"):
        /// with three tracks and the current one at index 1 it returns index 2; at index 2 it
        /// returns the first track if IsPlayLoop is set, otherwise null. Any other playOrder picks
        /// a random index. Exceptions fall back to the list's first item.
        /// </summary>
        AudioModel GetNextMusic()
        {
            AudioModel audioModel=null;
            try
            {
                // Tone tasks play a single file, so they never have a successor.
                if(curBoardcastTaskModel.IsTone)
                {
                    return null;
                }
                // The delayed-stop flag is consumed once: this call ends the chain and later tasks
                // start with it cleared.
                if (IsDelayStop)
                {
                    IsDelayStop = false;
                    return null;
                }
                var playOrder = curBoardcastTaskModel.Music.playOrder;

                var totalMusic = _musicList.Count();
                if ("顺序".Equals(playOrder))
                {
                    // If _currentMusic is not in the list, IndexOf gives -1 and index + 1 selects
                    // the first track. With an empty list index is -1, equal to totalMusic - 1, so
                    // the result is the first item (null) or null either way.
                    var index = _musicList.IndexOf(_currentMusic);

                    if (index == totalMusic - 1)
                    {
                        if (curBoardcastTaskModel.ExecutePlanInfo.IsPlayLoop)
                        {
                            audioModel = _musicList.FirstOrDefault();

                            return audioModel;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    audioModel = _musicList[index + 1];

                    return audioModel;
                }

                var index2 = 0;
                // Random.Next excludes the upper bound, so three tracks give 0 to 2; the same
                // track can be chosen again. An empty list gives index 0, the indexer throws, and
                // the catch returns null from FirstOrDefault.
                index2 = (new Random()).Next(0, totalMusic);
                audioModel = _musicList[index2];

                return audioModel;
            }
            catch
            {
                return _musicList.FirstOrDefault();
            }
        }


        /// <summary>
        /// Toggles the check mark on every row. The flag is flipped inside the loop, so with an
        /// empty list isSelectAll keeps its value.
        /// </summary>
        private void AllBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.isSelectAll)
                {
                    foreach (var item in li)
                    {
                        item.Check = "✓";
                        this.isSelectAll = true;
                    }
                }
                else
                {
                    foreach (var item in li)
                    {
                        item.Check = "";
                        this.isSelectAll = false;
                    }
                }

                // Refresh makes the grid redraw the Check column after the items were changed in
                // place.
                this.dataGrid.Items.Refresh();

            }
            catch
            {
            }
        }
        /// <summary>
        /// Removes all rows in select-all mode, otherwise the selected row, then rebinds the grid
        /// and saves. With no selection, RemoveAt(-1) throws and the empty catch skips the save.
        /// </summary>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(this.isSelectAll)
                {
                    this.li.Clear();
                }
                else
                {
                    var index = this.dataGrid.SelectedIndex;

                    this.li.RemoveAt(index);
                }

               this.dataGrid.ItemsSource = null;
               this.dataGrid.ItemsSource = li;
                this.dataGrid.Items.Refresh();

                SaveCurrentList(null);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Adds a task built in DailyTaskWindow; passing null opens it for a new task. The grid is
        /// rebound and the list saved whether or not the dialog was accepted.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {            
            try
            {
                if(this.li==null)
                {
                    // li can still be null if no task file was loaded yet, so it is created here
                    // before the first Add.
                    li = new ObservableCollection<BoardcastTaskModel>();
                }

                DailyTaskWindow window = new DailyTaskWindow(null);

                if (window.ShowDialog() == true)
                {
                    li.Add(window.boardcastTaskModel);
                }


                this.dataGrid.ItemsSource = null;
                this.dataGrid.ItemsSource = li;
                this.dataGrid.Items.Refresh();
                SaveCurrentList(null);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Replaces the whole list from a chosen file and saves it to the current timetable's task
        /// file. Files ending in .xlsx go through ReadMusicListFromExcel; any other file is read as
        /// JSON.
        /// </summary>
        private void ImpBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "file";
                openFileDialog.Filter = "文件(*.xlsx)|*.xlsx;|文件(*.json)|*.json;";
                // ShowDialog returns bool?, so the cast turns a null result into an exception
                // handled by the catch below.
                if ((bool)openFileDialog.ShowDialog())
                {
                    string filePath = openFileDialog.FileName;

                    if (filePath != null && filePath.Length > 0)
                    {
                        if (filePath.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // ReadMusicListFromExcel returns null after showing its own error, and
                            // the current list is kept in that case.
                            this.li = ReadMusicListFromExcel(filePath) ?? this.li;
                        }
                        else
                        {
                            // ReadMusicList never returns null: an empty or null JSON result
                            // becomes an empty collection, which then replaces the list.
                            this.li = ReadMusicList(filePath);
                        }

                        this.dataGrid.ItemsSource = null;
                        this.dataGrid.ItemsSource = li;
                        this.dataGrid.Items.Refresh();
                        SaveCurrentList(null);
                    }
                }
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds tasks from the sheet "MySheet" using the column layout GenerateData writes: 0
        /// start, 1 end, 2 title, 4–10 weekday marks, 11 play order, 12 weather, 13 volume, 14
        /// status. Column 3 is not read. Any exception shows a message and returns null, so the
        /// caller keeps its list.
        /// </summary>
        ObservableCollection<BoardcastTaskModel> ReadMusicListFromExcel(string fileName)
        {
            try
            {
                var boardcastTaskModels = new ObservableCollection<BoardcastTaskModel>();


                using (var excelHelper = new ExcelHelper(fileName))
                {
                    var dataTable = excelHelper.ExcelToDataTable("MySheet", true);

                    // Parsing with zh-CN culture governs how month names and AM/PM designators in
                    // the "tt" pattern are matched.
                    CultureInfo cultureInfo = new CultureInfo("zh-CN", true);
                   
                    // ParseExact tries each pattern in turn and only the time-of-day part is kept.
                    // "8:05:00" matches "h:mm:ss" and gives 8, 5, 0; "8:5:0" matches "h:m:s". A
                    // date-only value parses to 0:0:0.
                    string[] formats = { "h:mm:ss", "hh:mm:ss", "h:m:ss", "h:m:s", "HH:mm:ss", 
                                        "yyyy/MM/dd","yyyy/M/dd","yyyy/M/d",
                    "M/d/yyyy h/mm/ss",
                    "M/d/yyyy h:mm:ss tt",
                    "M/d/yyyy",
                    "yyyy-MM-dd HH:mm:ss",
                        "yyyy/MM/dd HH:mm:ss",
                        "yyyy-MM-dd H:mm:ss",
                        "yyyy/MM/dd H:mm:ss" };
                    foreach (DataRow row in dataTable.Rows)
                    {
                        var boardcastTaskModel = new BoardcastTaskModel();
                        //如果是以0开头的字符串，开头的0会被excel删除掉，DataTable读取之后的值与用excel打开文件看到的是不一样的。
                        //主要是excel对某些字符的格式进行了自动转换，如：时间，身份证号等等，excel会自动强制转成它认为的格式，而丢失原始字段类型

                        //读取开始时间
                        try
                        {
                            // An unparseable start cell leaves the new model's default StartTime;
                            // the empty catch keeps the row rather than dropping it.
                            var date = DateTime.ParseExact(row.ItemArray[0].ToString(), formats, cultureInfo, DateTimeStyles.AllowInnerWhite);

                            boardcastTaskModel.ExecutePlanInfo.StartTime = new TimeModel { Hour = date.Hour, Minute = date.Minute, Second = date.Second };
                            // TS is kept in step with Hour, Minute and Second.
                            boardcastTaskModel.ExecutePlanInfo.StartTime.TS=new TimeSpan( date.Hour,date.Minute,date.Second);
                        }
                        catch
                        {
                        }
                        //读取结束时间
                        try
                        {
                            var date = DateTime.ParseExact(row.ItemArray[1].ToString(), formats, cultureInfo, DateTimeStyles.AllowInnerWhite);

                            boardcastTaskModel.ExecutePlanInfo.EndTime = new TimeModel { Hour = date.Hour, Minute = date.Minute, Second = date.Second };
                            boardcastTaskModel.ExecutePlanInfo.EndTime.TS = new TimeSpan(date.Hour, date.Minute, date.Second);
                        }
                        catch
                        {
                        }

                        boardcastTaskModel.Title = row.ItemArray[2].ToString();
                        // A blank cell clears that weekday; any non-blank content leaves the
                        // model's default value, so any text, not just the check mark, keeps the
                        // day. Column 4 maps to Weeks[0], written as "一" by GenerateData.
                        if(string.IsNullOrWhiteSpace(row.ItemArray[4].ToString()))
                        {
                            boardcastTaskModel.ExecutePlanInfo.Weeks[0] = false;
                        }
                        if (string.IsNullOrWhiteSpace(row.ItemArray[5].ToString()))
                        {
                            boardcastTaskModel.ExecutePlanInfo.Weeks[1] = false;
                        }
                        if (string.IsNullOrWhiteSpace(row.ItemArray[6].ToString()))
                        {
                            boardcastTaskModel.ExecutePlanInfo.Weeks[2] = false;
                        }
                        if (string.IsNullOrWhiteSpace(row.ItemArray[7].ToString()))
                        {
                            boardcastTaskModel.ExecutePlanInfo.Weeks[3] = false;
                        }
                        if (string.IsNullOrWhiteSpace(row.ItemArray[8].ToString()))
                        {
                            boardcastTaskModel.ExecutePlanInfo.Weeks[4] = false;
                        }
                        if (string.IsNullOrWhiteSpace(row.ItemArray[9].ToString()))
                        {
                            boardcastTaskModel.ExecutePlanInfo.Weeks[5] = false;
                        }

                        if (string.IsNullOrWhiteSpace(row.ItemArray[10].ToString()))
                        {
                            boardcastTaskModel.ExecutePlanInfo.Weeks[6] = false;
                        }


                        boardcastTaskModel.Music.playOrder = row.ItemArray[11].ToString();
                        boardcastTaskModel.Weather = row.ItemArray[12].ToString();

                        // Volume falls back to 100 when the cell is not an integer, for example
                        // "45.5" or blank; no range check is applied here.
                        var volume = 100;

                        if (!Int32.TryParse(row.ItemArray[13].ToString(), out volume))
                        {
                            volume = 100;
                        }

                        // Only the exact text "运行" marks a task as running (IsEnding false); blank
                        // or any other text leaves it stopped, matching the "运行"/"停止" values
                        // GenerateData writes.
                        bool isEnding = true;
                        if ("运行".Equals(row.ItemArray[14].ToString())) {
                            isEnding = false;
                        }

                        boardcastTaskModel.IsEnding = isEnding;

                        boardcastTaskModel.Volume = volume;

                        
                            boardcastTaskModels.Add(boardcastTaskModel);
                    }

                }
                return boardcastTaskModels;


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return null;

        }

        /// <summary>
        /// Exports the list: a .xlsx name goes to SaveCurrentList2Excel, anything else is written
        /// as JSON to the chosen path rather than the timetable's own task file.
        /// </summary>
        private void expBtn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Title = "保存导出文件";
            dialog.FileName = "日常播音数据";
            dialog.Filter = "日常播音数据模板|*.xlsx;|日常播音数据文件|*.json;";
            var ret = dialog.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                string fullPath = dialog.FileName;
                if (fullPath.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase))
                {
                    SaveCurrentList2Excel(fullPath);
                }
                else
                {

                    SaveCurrentList(fullPath);

                }
            }
        }


        /// <summary>
        /// Writes GenerateData's table into the sheet "MySheet" of the named workbook. The success
        /// message appears only after the helper is disposed; an exception is only printed to the
        /// console, so the user then sees no message.
        /// </summary>
        void SaveCurrentList2Excel(string name)
        {
            try
            {
                using (var excelHelper = new ExcelHelper(name))
                {
                    //生产模版                
                    //生产模版数据                    
                    System.Data.DataTable dataTable = GenerateData();
                    int recordNumber = excelHelper.DataTableToExcel(dataTable, "MySheet", true);
                    if (recordNumber > 0)
                    {
                        Console.WriteLine("Number of imported data is {0} ", recordNumber);
                    }
                }

                System.Windows.MessageBox.Show("模板导出成功");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Column order here must match the indices ReadMusicListFromExcel reads. The "歌曲或列表"
        /// column is created but never filled, so it exports blank. Start and end come from
        /// TimeModel.ToString, so a round trip depends on that text matching one of the import
        /// formats.
        /// </summary>
        private System.Data.DataTable GenerateData()
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();
            dataTable.Columns.Add("开始时间");
            dataTable.Columns.Add("结束时间");
            dataTable.Columns.Add("主题");
            dataTable.Columns.Add("歌曲或列表");
            dataTable.Columns.Add("一");
            dataTable.Columns.Add("二");
            dataTable.Columns.Add("三");
            dataTable.Columns.Add("四");
            dataTable.Columns.Add("五");
            dataTable.Columns.Add("六");
            dataTable.Columns.Add("日");            
            dataTable.Columns.Add("播放方式");
            dataTable.Columns.Add("环境");
            dataTable.Columns.Add("音量");
            dataTable.Columns.Add("状态");


            foreach (var item in this.li)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["开始时间"] = item.ExecutePlanInfo.StartTime.ToString();
                dataRow["结束时间"] = item.ExecutePlanInfo.EndTime.ToString();
                dataRow["主题"] = item.Title;
                // Weeks[0] is written under "一" and Weeks[6] under "日", the same Monday-first
                // order as weekDay in PlayTimer_Tick.
                dataRow["一"] = item.ExecutePlanInfo.Weeks[0]?"✓":"";
                dataRow["二"] = item.ExecutePlanInfo.Weeks[1] ? "✓" : "";
                dataRow["三"] = item.ExecutePlanInfo.Weeks[2] ? "✓" : "";
                dataRow["四"] = item.ExecutePlanInfo.Weeks[3] ? "✓" : "";
                dataRow["五"] = item.ExecutePlanInfo.Weeks[4] ? "✓" : "";
                dataRow["六"] = item.ExecutePlanInfo.Weeks[5] ? "✓" : "";
                dataRow["日"] = item.ExecutePlanInfo.Weeks[6] ? "✓" : "";
                
                dataRow["播放方式"] = item.Music.playOrder;
                dataRow["环境"] = item.Weather;
                dataRow["音量"] = item.Volume;

                // IsEnding true exports as "停止", false as "运行".
                dataRow["状态"] = item.IsEnding?"停止":"运行";

                dataTable.Rows.Add(dataRow);
            }


            return dataTable;
        }


        /// <summary>
        /// Copies the selected row, or every row in select-all mode, to the clipboard as an
        /// indented JSON array; even one row is wrapped in a list so pasteBtn_Click can always read
        /// a collection. The local li shadows the field, which is reached as this.li.
        /// </summary>
        private void copyBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var li = new List<BoardcastTaskModel>();
                if(isSelectAll)
                {
                    li.AddRange(this.li);
                }
                else
                {
                    var index = this.dataGrid.SelectedIndex;
                    if (index < 0)
                    {
                        System.Windows.MessageBox.Show("请至少选择一行数据进行复制");
                        return;
                    }
                    // The grid's SelectedIndex is used directly as the index into this.li, because
                    // the grid is bound straight to that collection.
                    li.Add(this.li.ElementAt(index));
                }
               
                System.Windows.Clipboard.SetText(JsonConvert.SerializeObject(li, Newtonsoft.Json.Formatting.Indented));

                System.Windows.MessageBox.Show("复制成功");

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Appends tasks parsed from clipboard JSON to the end of the list and saves once
        /// afterwards. Text that is not a JSON array of tasks throws and is ignored by the empty
        /// catch.
        /// </summary>
        private void pasteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var li = JsonConvert.DeserializeObject<ObservableCollection<BoardcastTaskModel>>(System.Windows.Clipboard.GetText());
                if (li!=null && li.Count>0)
                {
                    foreach (var item in li)
                    {
                        this.li.Add(item);
                        this.dataGrid.ItemsSource = null;
                        this.dataGrid.ItemsSource = this.li;
                        this.dataGrid.Items.Refresh();
                    }

                    SaveCurrentList(null);
                }

            }
            catch
            {
            }
        }





        /// <summary>
        /// Marks tasks as running. In select-all mode it only sets the flags, and playback waits
        /// for the timer to reach each start second. For a single row it also starts playback at
        /// once when the current time lies inside the task's window on an enabled day.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int hangIndex = -1;
                if(isSelectAll)
                {
                    foreach(var item in li)
                    {
                        item.IsEnding = false;                        
                    }
                }
                else
                {
                    var index = this.dataGrid.SelectedIndex;
                    if (index < 0)
                    {
                        System.Windows.MessageBox.Show("请先选择需要运行的数据");
                        return;
                    }
                    this.li.ElementAt(index).IsEnding = false;
                    hangIndex = index;

                    // weekDay maps .NET numbering onto Weeks indices: Monday (1) becomes 0, and
                    // Sunday (0) becomes (0 + 6) % 7 = 6.
                    DateTime now = DateTime.Now;
                    //当前星期内第几天(注意.NET里周日是0，周一是1，周二是2，...，周六是6)
                    int weekDay = ((int)now.DayOfWeek + 6) % 7;
                    //判断今天是否为调休日
                    if (App.tiaoxius != null)
                    {
                        // The key is today at midnight. When App.tiaoxius contains it, the weekday
                        // of the mapped value replaces today's, so today follows that day's Weeks
                        // flag.
                        DateTime key = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0);
                        if (App.tiaoxius.ContainsKey(key))
                        {
                            DateTime tiaochuLinshi;
                            App.tiaoxius.TryGetValue(key, out tiaochuLinshi);
                            weekDay = ((int)tiaochuLinshi.DayOfWeek + 6) % 7;
                        }
                    }


                    BoardcastTaskModel boardcastTaskModel = this.li.ElementAt(index);
                    TimeModel start = boardcastTaskModel.ExecutePlanInfo.StartTime;
                    TimeModel end = boardcastTaskModel.ExecutePlanInfo.EndTime;
                    // Times become seconds since midnight: 08:30:15 gives 8 * 3600 + 30 * 60 + 15
                    // = 30615.
                    var dt1Sec = start.Hour * 3600 + start.Minute * 60 + start.Second;
                    var endSec = end.Hour * 3600 + end.Minute * 60 + end.Second;
                    var timeSec = now.Hour * 3600 + now.Minute * 60 + now.Second;
                    var weeks = boardcastTaskModel.ExecutePlanInfo.Weeks;

                    // Both comparisons are strict, so exactly at the start or end second nothing
                    // is started here, and a window whose end is earlier than its start never
                    // matches.
                    if (dt1Sec < timeSec &&
                    timeSec < endSec && weeks[weekDay])
                    {
                        PlayTask(boardcastTaskModel);
                    }

                    
                }
               
                this.dataGrid.ItemsSource = null;
                this.dataGrid.ItemsSource = li;
                this.dataGrid.Items.Refresh();

                // Rebinding the grid drops the selection, so the row just acted on is selected
                // again.
                if (hangIndex > -1)
                {
                    this.dataGrid.SelectedIndex = hangIndex;
                }
                // IsEnding is serialised, so the run state survives a reload.
                SaveCurrentList(null);

            }
            catch
            {
            }
        }
        /// <summary>
        /// Marks tasks as stopped, mirroring the run button. In select-all mode only the flags
        /// change and nothing playing is stopped. For a single row inside its window, StopTaskHand
        /// stops at once, ignoring IsPlayComplete.
        /// </summary>
        private void stopBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int hangIndex = -1;

                if (isSelectAll)
                {
                    foreach (var item in li)
                    {
                        item.IsEnding = true;
                    }
                }
                else
                {
                    var index = this.dataGrid.SelectedIndex;
                    if (index < 0)
                    {
                        System.Windows.MessageBox.Show("请先选择需要停止的数据");
                        return;
                    }
                    hangIndex = index;
                    this.li.ElementAt(index).IsEnding = true;

                    DateTime now = DateTime.Now;
                    //当前星期内第几天(注意.NET里周日是0，周一是1，周二是2，...，周六是6)
                    int weekDay = ((int)now.DayOfWeek + 6) % 7;
                    //判断今天是否为调休日
                    if (App.tiaoxius != null)
                    {
                        DateTime key = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0);
                        if (App.tiaoxius.ContainsKey(key))
                        {
                            DateTime tiaochuLinshi;
                            App.tiaoxius.TryGetValue(key, out tiaochuLinshi);
                            weekDay = ((int)tiaochuLinshi.DayOfWeek + 6) % 7;
                        }
                    }


                    BoardcastTaskModel boardcastTaskModel = this.li.ElementAt(index);
                    TimeModel start = boardcastTaskModel.ExecutePlanInfo.StartTime;
                    TimeModel end = boardcastTaskModel.ExecutePlanInfo.EndTime;
                    var dt1Sec = start.Hour * 3600 + start.Minute * 60 + start.Second;
                    var endSec = end.Hour * 3600 + end.Minute * 60 + end.Second;
                    var timeSec = now.Hour * 3600 + now.Minute * 60 + now.Second;
                    var weeks = boardcastTaskModel.ExecutePlanInfo.Weeks;

                    if (dt1Sec < timeSec &&
                    timeSec < endSec && weeks[weekDay])
                    {
                        StopTaskHand(boardcastTaskModel);
                    }
                }



                this.dataGrid.ItemsSource = null;
                this.dataGrid.ItemsSource = li;
                this.dataGrid.Items.Refresh();

                if(hangIndex>-1)
                {
                    this.dataGrid.SelectedIndex = hangIndex;
                }
                SaveCurrentList(null);

            }
            catch
            {
            }
        }
        /// <summary>
        /// Opens the selected task for editing and replaces it at the same index when the dialog is
        /// accepted, then rebinds and saves.
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // 编辑副本，取消时不改动原任务
                var index = this.dataGrid.SelectedIndex;
                // A JSON serialise and deserialise round trip gives the dialog an independent
                // object, nested ExecutePlanInfo and Music included.
                var window = new DailyTaskWindow(JsonConvert.DeserializeObject<BoardcastTaskModel>(JsonConvert.SerializeObject(this.dataGrid.SelectedItem)));
                if (window.ShowDialog() == true)
                {
                    this.li[index] = window.boardcastTaskModel;
                }

                this.dataGrid.ItemsSource = null;
                this.dataGrid.ItemsSource = li;
                this.dataGrid.Items.Refresh();

                SaveCurrentList(null);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows a single check mark on the selected row and leaves select-all mode. When nothing
        /// is selected the cast yields null, the assignment throws, and the empty catch leaves
        /// isSelectAll unchanged with every mark cleared.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                foreach (var item in li)
                {
                    item.Check = "";
                }
                (this.dataGrid.SelectedItem as BoardcastTaskModel).Check = "✓";

                this.dataGrid.Items.Refresh();


                isSelectAll = false;
            }
            catch
            {
            }
           

        }


        /// <summary>
        /// Loads a task list from JSON. A blank path means the current timetable's file: Title "X"
        /// gives "XdailyTasks.json" in Config.commonApplicationData. A null or empty result becomes
        /// an empty collection, so callers never receive null.
        /// </summary>
        private ObservableCollection<BoardcastTaskModel> ReadMusicList(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                var xiajixishiguangText = this.timeTablet.li.ElementAt(this.timeTablet.index).Title;

               filePath = Path.Combine(Config.commonApplicationData, xiajixishiguangText + "dailyTasks.json");
            }

            string json = JsonFileHelper.Read(filePath);
            var macList = JsonConvert.DeserializeObject<ObservableCollection<BoardcastTaskModel>>(json);
            if (macList == null || macList.Count <= 0)
            {
                macList = new ObservableCollection<BoardcastTaskModel>();
            }

            return macList;
        }



        /// <summary>
        /// Writes the whole list as indented JSON; a blank path picks the current timetable's file
        /// using the same naming as ReadMusicList. Nearly every edit calls this with null.
        /// </summary>
        private void SaveCurrentList(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                var xiajixishiguangText = this.timeTablet.li.ElementAt(this.timeTablet.index).Title;

                fullPath = Path.Combine(Config.commonApplicationData, xiajixishiguangText + "dailyTasks.json");
            }

            var str = JsonConvert.SerializeObject(this.li, Newtonsoft.Json.Formatting.Indented);

            JsonFileHelper.Write(fullPath, str);

        }


        /// <summary>
        /// Loads the timetables, binds the combo box and starts the play timer. The null check
        /// means the timer and its Tick handler are only attached once.
        /// </summary>
        private void Init()
        {
            try
            {
                this.timeTablet = ReadTimeTablet();


                this.DailyTaskCBox.ItemsSource = this.timeTablet.li;
                this.DailyTaskCBox.SelectedIndex = this.timeTablet.index;

                if (mDataTimer != null)
                {
                }
                else
                {
                    mDataTimer = new DispatcherTimer();
                    mDataTimer.Tick += PlayTimer_Tick;
                    mDataTimer.Interval = TimeSpan.FromSeconds(1);

                    mDataTimer.Start();
                }
               
                

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Runs every second and starts or stops each running task whose start or end second fell
        /// since the previous tick. lastSec is reset to nowSec - 1 on the first tick and whenever
        /// the clock goes backwards, as at midnight: after 86399, a tick at 0 sets lastSec to -1,
        /// so a start at 0 still fires.
        /// </summary>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                DateTime now = DateTime.Now;
                bool hasChange = false;
                var nowSec = now.Hour * 3600 + now.Minute * 60 + now.Second;
                if (lastSec < 0 || lastSec > nowSec)
                {
                    lastSec = nowSec - 1;
                }
                //当前星期内第几天(注意.NET里周日是0，周一是1，周二是2，...，周六是6)
                int weekDay = ((int)now.DayOfWeek + 6) % 7;
                //判断今天是否为调休日
                if (App.tiaoxius != null)
                {
                    DateTime key = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0);
                    if (App.tiaoxius.ContainsKey(key))
                    {
                        DateTime tiaochuLinshi;
                        App.tiaoxius.TryGetValue(key, out tiaochuLinshi);
                        weekDay = ((int)tiaochuLinshi.DayOfWeek + 6) % 7;
                    }
                }

                // Only tasks with IsEnding false are scheduled; stopped tasks are skipped
                // entirely.
                foreach (var item in this.li)
                {
                    if (!item.IsEnding)
                    {
                        TimeModel start = item.ExecutePlanInfo.StartTime;
                        TimeModel end = item.ExecutePlanInfo.EndTime;

                        var weeks = item.ExecutePlanInfo.Weeks;

                        // Start and end act when they fall after the previous tick's second and
                        // up to this one, so a second skipped by timer drift is not missed. When
                        // start equals end, the task starts and stops in the same tick.
                        var startSec = start.Hour * 3600 + start.Minute * 60 + start.Second;
                        var endSec = end.Hour * 3600 + end.Minute * 60 + end.Second;
                        if (lastSec < startSec && startSec <= nowSec
                            && weeks[weekDay])

                        {
                            PlayTask(item)

                            ;
                            hasChange = true;
                        }

                        if (lastSec < endSec && endSec <= nowSec
                             && weeks[weekDay])
                        {
                            // Unlike the manual stop, StopTaskTimer honours IsPlayComplete and may
                            // let the current track finish.
                            StopTaskTimer(item, now);
                            hasChange = true;
                        }
                    }


                }
                // Updated on every tick, so each second is checked once: if ticks land at 100 and
                // then 103, starts at 101, 102 and 103 all fire on the second tick.
                lastSec = nowSec;

                // The grid is rebound only when a task was started or stopped, to show the changed
                // Status without redrawing every second.
                if (hasChange)
                {
                    this.dataGrid.ItemsSource = null;
                    this.dataGrid.ItemsSource = li;
                    this.dataGrid.Items.Refresh();
                }

            }
            catch (Exception ex)
            {

                // Writes a marker entry naming the handler, then the caught exception itself.
                LogUtil.WriteLog(new Exception("PlayTimer_Tick"), "");
                LogUtil.WriteLog(ex, "");
            }
        }



        /// <summary>
        /// Starts a task if its weather matches: "全天候" always plays, otherwise the task's Weather
        /// must contain Settings.Default.weather, so a task "AB" plays under setting "B" but not
        /// "C". Status becomes Play only when dispatch returns normally; any exception is swallowed
        /// and leaves Status as it was.
        /// </summary>
        void PlayTask(BoardcastTaskModel boardcastTaskModel)
        {
            try
            {

                var weather = Settings.Default.weather;

                if (!"全天候".Equals(boardcastTaskModel.Weather))
                {
                    if (!boardcastTaskModel.Weather.Contains(weather))
                    {
                        return;
                    }
                }
                if (boardcastTaskModel.IsTone)
                {
                    PlayToneTask(boardcastTaskModel);
                    boardcastTaskModel.Status = MusicStatusEnum.Play;
                }
                else
                {
                    PlayMusicTask(boardcastTaskModel);
                    boardcastTaskModel.Status = MusicStatusEnum.Play;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Plays the task's TonePath once. In voice-card mode it delegates to
        /// PlayToneTaskVoiceCard; otherwise musicPlayer plays it, and when it ends GetNextMusic
        /// returns null because the task IsTone.
        /// </summary>
        void PlayToneTask(BoardcastTaskModel boardcastTaskModel)
        {
            if (Settings.Default.playClass == 2)
            {
                PlayToneTaskVoiceCard(boardcastTaskModel);
                return;
            }


            var path = boardcastTaskModel.TonePath;

            // Volume 0–100 is scaled to 0.0–1.0, so 80 becomes 0.8.
            musicPlayer.Volume = (float)boardcastTaskModel.Volume / 100;

            this.curBoardcastTaskModel = boardcastTaskModel;
            _currentMusic = null;

            // With _musicList null, the only way out of GetNextMusic for this task is its IsTone
            // check.
            _musicList = null;
            msgTb.Text = "播放" + this.curBoardcastTaskModel.Title;


            musicPlayer.Open(new Uri(path, UriKind.RelativeOrAbsolute));

            musicPlayer.Play();

        }


        /// <summary>
        /// Plays the tone file on each enabled sound device with its own reader. It does not change
        /// curBoardcastTaskModel, and each device is released by its own handler when playback
        /// stops.
        /// </summary>
        void PlayToneTaskVoiceCard(BoardcastTaskModel boardcastTaskModel)
        {
            isHandStop = false;
            if (waveOuts == null)
            {
                waveOuts = new List<WaveOut>(10);
            }

            

            var path = boardcastTaskModel.TonePath;
            
            var deviceCount = WaveOut.DeviceCount;

            if(boardcastTaskModel.WaveOuts==null)
            {
                // Default device mask: device 0 off, devices 1 to 9 on; index n of the mask is
                // device number n.
                boardcastTaskModel.WaveOuts = new bool[] { false, true, true, true, true, true, true, true, true, true };
            }

            for (int n = 0; n < deviceCount; n++)
            {
                if (boardcastTaskModel.WaveOuts[n])
                {
                    MediaFoundationReader mediaFoundationReader;
                    WaveOut waveOut;
                    // Locals declared inside the loop are captured per iteration, so each stop
                    // handler disposes its own device and reader.
                    mediaFoundationReader = new MediaFoundationReader(path);

                    waveOut = new WaveOut();
                    waveOut.DeviceNumber = n;
                    waveOut.Volume =(float) boardcastTaskModel.Volume / 100;
                    waveOut.Init(mediaFoundationReader);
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
        /// Starts a music task on every enabled device with the first track, recording the track
        /// and reader per device so Dd_PlaybackStopped can chain each device on its own. First()
        /// throws on an empty list, which PlayTask catches.
        /// </summary>
        void PlayMusicTaskVoiceCard(BoardcastTaskModel boardcastTaskModel)
        {
            isHandStop = false;
            this.curBoardcastTaskModel = boardcastTaskModel;
            _currentMusic = null;
            _musicList = boardcastTaskModel.Music.musicList;

            if (waveOuts == null)
            {
                waveOuts = new List<WaveOut>(10);
            }

            var audioModel = boardcastTaskModel.Music.musicList.First();
            _currentMusic = audioModel;


            var deviceCount = WaveOut.DeviceCount;

            if(boardcastTaskModel.WaveOuts==null)
            {
                // Unlike the tone default, every one of the ten devices is enabled here, device 0
                // included.
                boardcastTaskModel.WaveOuts = new bool[] { true, true, true, true, true, true, true, true, true, true };
            }

            for (int n = 0; n < deviceCount; n++)
            {
                if (boardcastTaskModel.WaveOuts[n])
                {
                    MediaFoundationReader mediaFoundationReader;
                    WaveOut waveOut;
                    mediaFoundationReader = new MediaFoundationReader(audioModel.path);

                    waveOut = new WaveOut();
                    waveOut.DeviceNumber = n;
                    waveOut.Volume =(float) boardcastTaskModel.Volume / 100;
                    waveOut.Init(mediaFoundationReader);
                    waveOut.Play();
                    waveOut.PlaybackStopped += Dd_PlaybackStopped;
                    waveOuts.Add(waveOut);
                    waveOutMusics[waveOut] = audioModel;
                    waveOutReaders[waveOut] = mediaFoundationReader;
                }
            }

         }

        /// <summary>
        /// Runs when any voice-card music device stops, after a track ends or after Stop. It
        /// disposes that device's reader; unless the stop was by hand it plays the next track on
        /// the same device. The finally block releases any device left stopped, whether there was
        /// no next track or the new file failed to open.
        /// </summary>
        private void Dd_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            WaveOut waveOut = (WaveOut)sender;
            try
            {
                //放完的曲目释放文件
                waveOutReaders[waveOut].Dispose();
                if (isHandStop)
                {
                    return;
                }
                // Each device's WaveOut raises this on its own and asks GetNextMusic separately
                // from the track that device finished, so in sequential order every device
                // plays the same next track, and in random order the devices can pick different
                // tracks.
                _currentMusic = waveOutMusics[waveOut];
                _currentMusic = GetNextMusic();

                if (_currentMusic == null)
                {
                    return;
                }

                MediaFoundationReader mediaFoundationReader;
                 
                mediaFoundationReader = new MediaFoundationReader(_currentMusic.path);
                waveOutMusics[waveOut] = _currentMusic;
                waveOutReaders[waveOut] = mediaFoundationReader;
                
                // The stopped WaveOut is re-initialised with the new reader and played again, so
                // its state is no longer Stopped and the finally block keeps it.
                waveOut.Init(mediaFoundationReader);
                waveOut.Play();
            }
            catch
            {
            }
            finally
            {
                //不再接着播放的声卡释放掉
                if (waveOut.PlaybackState == PlaybackState.Stopped)
                {
                    waveOutReaders.Remove(waveOut);
                    waveOutMusics.Remove(waveOut);
                    waveOuts.Remove(waveOut);
                    waveOut.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets isHandStop before stopping, so each resulting PlaybackStopped call releases its
        /// device instead of chaining to another track. Every WaveOut in the list is stopped,
        /// whichever task it belongs to.
        /// </summary>
        void StopTaskVoiceCardHand(BoardcastTaskModel boardcastTaskModel)
        {
            isHandStop = true;
            if (waveOuts==null)
            {
                return;
            }
            foreach(var item in waveOuts)
            {
                item.Stop();
            }
        }

        /// <summary>
        /// Timer stop in voice-card mode: tones stop at once; music with IsPlayComplete only sets
        /// isHandStop, so the current tracks finish and the devices are then released without a
        /// next track; other music stops at once.
        /// </summary>
        void StopTaskVoiceCardTimer(BoardcastTaskModel boardcastTaskModel)
        {
            if (boardcastTaskModel.IsTone)
            {
                StopTaskVoiceCardHand(boardcastTaskModel);
            }
            else
            {
                if (boardcastTaskModel.ExecutePlanInfo.IsPlayComplete)
                {
                    isHandStop = true;
                }
                else
                {
                    StopTaskVoiceCardHand(boardcastTaskModel);
                }
            }
        }

        /// <summary>
        /// Starts a music task with its first track on the MediaPlayer path, or delegates to the
        /// voice-card path. An empty list makes audioModel null and the line writing msgTb throws,
        /// which PlayTask catches.
        /// </summary>
        void PlayMusicTask(BoardcastTaskModel boardcastTaskModel)
        {
            // Cleared first so a delayed stop left by a previous task cannot end this task's chain
            // after its first track.
            IsDelayStop = false;
            if (Settings.Default.playClass == 2)
            {
                PlayMusicTaskVoiceCard(boardcastTaskModel);
                return;
            }


            musicPlayer.Volume =(float) boardcastTaskModel.Volume / 100;

            this.curBoardcastTaskModel = boardcastTaskModel;

            _currentMusic = null;

            _musicList = boardcastTaskModel.Music.musicList;

            var audioModel = curBoardcastTaskModel.Music.musicList.FirstOrDefault();

            _currentMusic = audioModel;
            msgTb.Text = "播放" + audioModel.name;


            if ("0".Equals(_currentMusic.type))
            {
                if (_currentMusic.path.EndsWith(".mp4", StringComparison.CurrentCultureIgnoreCase))
                {
                    VideoPlayWindow video = new VideoPlayWindow();
                    video.Closed += VideoPlayWindow_Closed;
                    video.Show();
                    video.Play(_currentMusic.path);
                    return;
                }


                musicPlayer.Open(new Uri(_currentMusic.path, UriKind.RelativeOrAbsolute));
            }
            else
            {
                musicPlayer.Open(new Uri(_currentMusic.url, UriKind.RelativeOrAbsolute));
            }
            musicPlayer.Play();
        }


        /// <summary>
        /// Manual stop: halts playback at once regardless of IsPlayComplete. In voice-card mode
        /// Status is not changed here.
        /// </summary>
        void StopTaskHand(BoardcastTaskModel boardcastTaskModel)
        {
            if (Settings.Default.playClass == 2)
            {
                StopTaskVoiceCardHand(boardcastTaskModel);
                return;
            }


            musicPlayer.Stop();
            boardcastTaskModel.Status = MusicStatusEnum.Stop;

        }
        /// <summary>
        /// Timer stop on the MediaPlayer path: tones stop at once; music with IsPlayComplete only
        /// sets IsDelayStop, so the current track plays out and GetNextMusic then ends the chain.
        /// Status becomes Stop in both cases, even while a track is still playing.
        /// </summary>
        void StopTaskTimer(BoardcastTaskModel boardcastTaskModel,DateTime now)
        {
            if(Settings.Default.playClass==2)
            {
                StopTaskVoiceCardTimer(boardcastTaskModel);
                return;
            }
            if(boardcastTaskModel.IsTone)
            {
                musicPlayer.Stop();               
            }
            else
            {
                if(boardcastTaskModel.ExecutePlanInfo.IsPlayComplete)
                {
                    IsDelayStop = true;
                }
                else
                {
                    musicPlayer.Stop();
                }                
            }
            boardcastTaskModel.Status = MusicStatusEnum.Stop;
        }


        /// <summary>
        /// Reads TimeTablet.json and returns it when it has at least one entry; otherwise it builds
        /// three built-in entries, the first two with start and end values and the third without,
        /// and selects index 0.
        /// </summary>
        private TimeTablet ReadTimeTablet()
        {
            string json = JsonFileHelper.Read(Path.Combine(Config.commonApplicationData, "TimeTablet.json"));
            var timeTablet = JsonConvert.DeserializeObject<TimeTablet>(json);

            if (timeTablet!=null && timeTablet.li.Count>0)
            {
                return timeTablet;
            }

            //-------默认值
            var timeTable = new TimeTablet();
            ObservableCollection<TimeTabletDetail> li = new ObservableCollection<TimeTabletDetail>();
            li.Add(new TimeTabletDetail { Id = "001", Title = "夏季作息时间" ,start=new DateTime(2023,5,1),end=new DateTime(2023,9,30) });
            li.Add(new TimeTabletDetail { Id = "002", Title = "冬季季作息时间",start=new DateTime(2023,10,1),end=new DateTime(2024,4,30) });
            li.Add(new TimeTabletDetail { Id = "003", Title = "考试时间表"});

            timeTable.index = 0;
            timeTable.li = li;

            return timeTable;
        }

        /// <summary>
        /// Switches timetable: stores the chosen index in TimeTablet.json, loads that timetable's
        /// task file into li, and rebinds the grid. Every loaded task's Status is reset to Stop,
        /// since nothing in the new list is playing yet.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {

            
            var temp = e.AddedItems[0] as TimeTabletDetail;

            var index = this.timeTablet.li.IndexOf(temp);

            this.timeTablet.index = index;

            var json = JsonConvert.SerializeObject(this.timeTablet, Newtonsoft.Json.Formatting.Indented);
            JsonFileHelper.Write(Path.Combine(Config.commonApplicationData,"TimeTablet.json"), json);

            // Same naming as the default in ReadMusicList and SaveCurrentList, passed explicitly
            // here.
            var fileName = Path.Combine(Config.commonApplicationData, temp.Title + "dailyTasks.json");
            this.li= ReadMusicList(fileName);

                foreach(var item in this.li)
                {
                    item.Status = MusicStatusEnum.Stop;
                }
            this.dataGrid.ItemsSource = null;
            this.dataGrid.ItemsSource = this.li;
                this.dataGrid.Items.Refresh();
            }
            catch
            {

            }


        }

        /// <summary>
        /// Deletes the selected timetable after confirmation, then selects the last entry. With
        /// three entries and index 1 deleted, index becomes 0 and SelectedIndex becomes 1;
        /// ComboBox_SelectionChanged then records that selection as timeTablet.index and loads its
        /// tasks.
        /// </summary>
        private void DeleteTimeTableBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.MessageBox.Show("是否确认删除", "请确认", MessageBoxButton.YesNo) ==
                            MessageBoxResult.Yes)
                {
                    this.timeTablet.li.RemoveAt(this.timeTablet.index);
                    this.timeTablet.index = this.timeTablet.index - 1;

                    this.DailyTaskCBox.Items.Refresh();
                    this.DailyTaskCBox.SelectedIndex = this.timeTablet.li.Count - 1;
                }

                MyPopup.IsOpen = false;

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Adds a timetable with the entered name and selects it. The index increment is superseded
        /// when the selection change stores the new entry's position and loads its task file, which
        /// ReadMusicList turns into an empty list if no file exists yet.
        /// </summary>
        private void AddTimeTabletBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddTimeTabletWindow addTimeTabletWindow = new AddTimeTabletWindow("");


                if (addTimeTabletWindow.ShowDialog() == true)
                {
                    if (!string.IsNullOrWhiteSpace(addTimeTabletWindow.name))
                    {
                        var t = new TimeTabletDetail();
                        t.Title = addTimeTabletWindow.name;
                        this.timeTablet.li.Add(t);

                        this.timeTablet.index = this.timeTablet.index + 1;

                        this.DailyTaskCBox.Items.Refresh();
                        this.DailyTaskCBox.SelectedIndex = this.timeTablet.li.Count- 1;
                    }
                }

                MyPopup.IsOpen = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toggles MyPopup; the timetable add, edit and delete handlers close it again when they
        /// finish.
        /// </summary>
        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            if(MyPopup.IsOpen)
            {
                MyPopup.IsOpen = false;
                return;
            }
            MyPopup.IsOpen = true;
        }

        /// <summary>
        /// Row headers show 1-based positions: the row at index 0 shows 1.
        /// </summary>
        private void dataGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// Renames the selected timetable. Because task files are named from the Title, the
        /// existing file is moved to the new name so the tasks stay attached; if no file exists
        /// under the old name, nothing is moved.
        /// </summary>
        private void EditTimeTabletBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = this.timeTablet.li.ElementAt(DailyTaskCBox.SelectedIndex);
                var originalName = item.Title;
                var originalDaiylTaskFile =System.IO.Path.Combine(Config.commonApplicationData, originalName + "dailyTasks.json");
                AddTimeTabletWindow addTimeTabletWindow = new AddTimeTabletWindow(item.Title);
                if (addTimeTabletWindow.ShowDialog() == true)
                {
                    if (!string.IsNullOrWhiteSpace(addTimeTabletWindow.name))
                    {
                        item.Title = addTimeTabletWindow.name;

                        //更改日常任务名称
                        var newDaiylTaskFile = System.IO.Path.Combine(Config.commonApplicationData, item.Title + "dailyTasks.json");
                        //旧文件名存在，才需要更新名称
                        if(File.Exists(originalDaiylTaskFile))
                        {
                            File.Move(originalDaiylTaskFile, newDaiylTaskFile);
                        }

                        // Clearing and resetting ItemsSource makes the combo box redisplay the
                        // changed Title.
                        this.DailyTaskCBox.ItemsSource = null;
                        this.DailyTaskCBox.ItemsSource = this.timeTablet.li;
                        this.DailyTaskCBox.Items.Refresh();
                        this.DailyTaskCBox.SelectedIndex = this.timeTablet.index;
                    }
                }
                MyPopup.IsOpen = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves the selected task up one row and saves. A task at index 3 is removed and
        /// reinserted at 2, and the selection follows it; index 0 or no selection does nothing.
        /// </summary>
        private void preBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentIndex = this.dataGrid.SelectedIndex;
                if(currentIndex<=0)
                {
                    return;
                }
                BoardcastTaskModel boardcastTaskModel = this.li.ElementAt(currentIndex);

                this.li.RemoveAt(currentIndex);

                this.li.Insert(currentIndex-1, boardcastTaskModel);

                this.dataGrid.Items.Refresh();

                this.dataGrid.SelectedIndex = currentIndex - 1;

                SaveCurrentList(null);

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Moves the selected task to the top: index 3 is removed and inserted at 0, and the
        /// selection moves to 0.
        /// </summary>
        private void preeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentIndex = this.dataGrid.SelectedIndex;
                if (currentIndex <= 0)
                {
                    return;
                }
                BoardcastTaskModel boardcastTaskModel = this.li.ElementAt(currentIndex);

                this.li.RemoveAt(currentIndex);

                this.li.Insert(0, boardcastTaskModel);

                this.dataGrid.Items.Refresh();

                this.dataGrid.SelectedIndex = 0;

                SaveCurrentList(null);

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Moves the selected task down one row. It inserts the task at currentIndex + 2 before
        /// removing the original: [A, B, C] at index 0 becomes [A, B, A, C], then [B, A, C], with A
        /// now at index 1. The last row does nothing.
        /// </summary>
        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentIndex = this.dataGrid.SelectedIndex;
                if (currentIndex >=this.li.Count - 1)
                {
                    return;
                }
                BoardcastTaskModel boardcastTaskModel = this.li.ElementAt(currentIndex);

                this.li.Insert(currentIndex+2, boardcastTaskModel);

                this.li.RemoveAt(currentIndex);

                this.dataGrid.Items.Refresh();

                this.dataGrid.SelectedIndex = currentIndex + 1;

                SaveCurrentList(null);

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Moves the selected task to the end: [A, B, C] at index 0 becomes [B, C, A] and the
        /// selection moves to the last row; the last row itself does nothing.
        /// </summary>
        private void backkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentIndex = this.dataGrid.SelectedIndex;
                if (currentIndex >= this.li.Count - 1)
                {
                    return;
                }
                BoardcastTaskModel boardcastTaskModel = this.li.ElementAt(currentIndex);
                this.li.RemoveAt(currentIndex);              
                this.li.Add(boardcastTaskModel);
                this.dataGrid.Items.Refresh();
                this.dataGrid.SelectedIndex = li.Count - 1;
                SaveCurrentList(null);

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
