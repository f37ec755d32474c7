/*
 * View model for the dialog that creates or edits a music broadcast task. It loads an existing
 * BoardcastTaskModel into an editable list of MusicInfoModel rows, or starts from defaults when
 * none is given. Commands let the user add, reorder, check, preview and time the rows. On save,
 * GenerateValue writes the checked rows, play order and weather back into Value, runs the checks,
 * and hands Value to the hosting DailyTaskWindow. Every row's CheckChanged event is wired to
 * OnCheckedChanged, so the header summary sent through Messenger is recomputed whenever a row's
 * check changes.
 */
using ZenvaLio.business;
using ZenvaLio.pages;
using ZenvaLio.windows;
using Microsoft.Win32;
using sing_broadcast.Command;
using sing_broadcast.Model;
using sing_broadcast.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using elteNia.Properties;
using elteNia.util;

namespace sing_broadcast.ViewModel
{
    public class AddNewMusicTaskWindowVM : ViewModelBase
    {
        #region Commands
        //
        //  命令
        //

        public DelegateCommand2 SaveCommand { get { return new DelegateCommand2(PerformSaveCommand); } }
        /// <summary>
        /// Each getter builds a new DelegateCommand2 on every read. The commands keep no state of
        /// their own; all state lives in this view model's fields.
        /// </summary>
        public DelegateCommand2 CancelCommand { get { return new DelegateCommand2(PerformCancelCommand); } }
        public DelegateCommand2 AddMusicCommand { get { return new DelegateCommand2(PerformAddMusicCommand); } }
        public DelegateCommand2 AddImplCommand { get { return new DelegateCommand2(PerformAddImplCommand); } }
        public DelegateCommand2 SelecteAddCommand { get { return new DelegateCommand2(PerfromSelecteAddCommand); } }
        public DelegateCommand2 ClearSelecteCommand { get { return new DelegateCommand2(PerformClearSelecteCommand); } }
        public DelegateCommand2 MoveDownCommand { get { return new DelegateCommand2(PerformMoveDownCommand); } }
        public DelegateCommand2 MoveUpCommand { get { return new DelegateCommand2(PerformMoveUpCommand); } }
        public DelegateCommand2 SearchCommand { get { return new DelegateCommand2(PerformSearchCommand); } }
        public DelegateCommand2 JiSuanCommand { get { return new DelegateCommand2(PerformJiSuanCommand); } }
        public DelegateCommand2 DoubleClickPlayCommand { get { return new DelegateCommand2(PerformDoubleClickPlayCommand); } }
        #endregion

        #region Fields
        BoardcastTaskModel _value;
        Weather _weather;
        bool[] _weeks = new bool[7];
        /// <summary>
        /// Opened by PerformAddMusicCommand and closed by PerformAddImplCommand once the user picks
        /// a source from the popup.
        /// </summary>
        bool _isAddPopup;
        List<string> _PlayModes;
        string _playMode;
        /// <summary>
        /// Toggles preview playback. The first double-click plays a row, and the next double-click
        /// stops the shared player, whichever row it lands on.
        /// </summary>
        bool isTryPlay;
        #endregion

        #region properities

        public Weather Weather { get { return _weather; } set { _weather = value; OnPropertyChanged("Weather"); } }

        public BoardcastTaskModel Value { get { return _value; } set { _value = value; OnPropertyChanged("Value"); } }


        public bool[] Weeks { get { return _weeks; } set { _weeks = value; OnPropertyChanged("Weeks"); } }

        public bool IsAddPopup { get { return _isAddPopup; } set { _isAddPopup = value; OnPropertyChanged("IsAddPopup"); } }

        public List<string> PlayModes { get { return _PlayModes; } set { _PlayModes = value; OnPropertyChanged("PlayModes"); } }

        public string PlayMode { get { return _playMode; } set { _playMode = value; OnPropertyChanged("PlayMode"); } }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="model"></param>
        public AddNewMusicTaskWindowVM(BoardcastTaskModel model)
        {
            // Defaults for a new task: start is now, end is one hour later, interval 0 and volume
            // 50. These are discarded when an existing model is passed in, because Value is
            // replaced below.
            Value = new BoardcastTaskModel();
            Value.ExecutePlanInfo.StartTime.TS = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            Value.ExecutePlanInfo.EndTime.TS = new TimeSpan(DateTime.Now.Hour + 1, DateTime.Now.Minute, DateTime.Now.Second);
            Value.ExecutePlanInfo.Interval = 0;
            Value.Volume = 50;
            Weather = Weather.All;
            Musics = new ObservableCollection<MusicInfoModel>();
            PlayModes = new List<string>() { "顺序", "随机" };
            // With no model, the list stays empty and the play mode is the first option, so the
            // header is never sent here.
            if (model == null)
            {
                PlayMode = PlayModes.FirstOrDefault();
                return;
            }
            if (model.Music != null && model.Music.musicList != null)
            {
                foreach (var song in model.Music.musicList)
                {
                    var isLocalMusic = true;
                    // Type "1" marks a remote song. Any other value, including null, is treated as
                    // local. GenerateValue writes the same codes back.
                    if ("1".Equals(song.type))
                    {
                        isLocalMusic = false;
                    }
                    var sg = new MusicInfoModel()
                    {
                        IsLocalMusic = isLocalMusic,
                        FilePath = song.path,
                        Id = song.id,
                        IsChecked = true,
                        Name = song.name,
                        Url = song.url,
                        Time = MP3TimeReader.GetLenString(song.len),
                        Ts = song.timeSpan
                    };
                    // Wiring every row, including those added later, keeps the header count and
                    // duration current as rows are checked and unchecked.
                    sg.CheckChanged += OnCheckedChanged;
                    Musics.Add(sg);
                }
            }
            PlayMode = model.Music.playOrder;
            // The passed model itself becomes Value, so edits made through bindings change the
            // caller's object directly.
            Value = model;
            // An empty stored play order falls back to "顺序", the sequential option.
            if (string.IsNullOrWhiteSpace(PlayMode))
            {
                PlayMode = "顺序";
            }
            SetHeaderContent();
            // The weather text is the reverse of the mapping in GenerateValue. An unrecognised
            // string leaves Weather at All, set above.
            if ("全天候".Equals(model.Weather))
            {
                Weather = Weather.All;
            }
            else if ("仅晴天".Equals(model.Weather))
            {
                Weather = Weather.Fine;
            }
            else if ("仅阴天".Equals(model.Weather))
            {
                Weather = Weather.Cloudy;
            }
        }

        private void OnCheckedChanged(bool obj)
        {
            SetHeaderContent();
        }

        #region methods

        /// <summary>
        /// 设置头部内容
        /// </summary>
        private void SetHeaderContent()
        {
            // An empty list returns without sending, so the header keeps its previous text.
            int count = Musics.Count();
            if (count < 1)
            {
                return;
            }
            int checkedCount = Musics.Where(i => i.IsChecked).Count();
            int seccount = 0;
            TimeSpan t = TimeSpan.Zero;
            foreach (var item in Musics)
            {
                if (item.IsChecked)
                {
                    // Duration is summed in whole seconds parsed from each checked row's Time
                    // string. For example, 00:03:00 plus 00:04:30 gives 450, which GetLenString
                    // then formats.
                    seccount += MP3TimeReader.GetIntergerLens(item.Time);
                    t = t.Add(item.Ts);
                }
            }
            string str = MP3TimeReader.GetLenString(seccount.ToString());
            string vl = string.Format("歌曲【共{0}首，已选{1}首，时长：{2}】", count, checkedCount, str);

            // The "HeaderChanged1" token must match the receiver's registration, or the header
            // will not update.
            Messenger.Default.Send<string>(vl, "HeaderChanged1");
        }



        /// <summary>
        /// 手动添加背景音乐
        /// </summary>
        /// <param name="obj"></param>
        private void PerformAddMusicCommand(object obj)
        {
            this.IsAddPopup = true;
        }

        private void PerformMoveDownCommand(object obj)
        {
            if (Music == null)
            {
                return;
            }
            // Music is the selected row. Swapping it with the next row and then assigning a new
            // collection raises the Musics change. For example, [A,B,C] with B selected becomes
            // [A,C,B].
            var index = Musics.IndexOf(Music);
            if (index == Musics.Count - 1)
            {
                return;
            }
            var t = Musics[index + 1];
            var t1 = this.Music;
            var m = new ObservableCollection<MusicInfoModel>();
            for (int i = 0; i < Musics.Count; i++)
            {

                if (i == index)
                {
                    m.Add(t);
                }
                else if (i == index + 1)
                {
                    m.Add(t1);
                }
                else
                {
                    m.Add(Musics[i]);
                }
            }
            // The selected row object is unchanged, so Music still points to the moved item and
            // repeated presses keep moving it down.
            Musics = m;
        }

        private void PerformSearchCommand(object obj)
        {

        }

        private void PerformJiSuanCommand(object obj)
        {
            try
            {
                // Sets the end time to the start time plus the total length of the checked rows.
                // An empty list leaves the end time as it was.
                if (Musics.Count() < 1)
                {
                    return;
                }
                int checkedCount = Musics.Where(i => i.IsChecked).Count();
                int seccount = 0;
                TimeSpan t = TimeSpan.Zero;
                foreach (var item in Musics)
                {
                    if (item.IsChecked)
                    {
                        // A positive Ts is used as is. Otherwise the Time string is parsed. Rows
                        // from the online window have no Ts copied, so they take this fallback.
                        if (item.Ts.CompareTo(TimeSpan.Zero) > 0)
                        {
                            t = t.Add(item.Ts);
                        }
                        else
                        {
                            t = t.Add(MP3TimeReader.getTimeSpan(item.Time));

                        }
                    }
                }
                // Example: a start of 08:00:00 with checked rows of 3:00 and 4:30 gives an end of
                // 08:07:30.
                TimeSpan final = Value.ExecutePlanInfo.StartTime.TS.Add(t);
                Value.ExecutePlanInfo.EndTime.TS = final;
                // EndTime is nested inside Value, so raising the change on Value is what refreshes
                // bindings to the end time.
                OnPropertyChanged("Value");
            }
            catch
            {
            }
        }

        private void PerformDoubleClickPlayCommand(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
                MusicInfoModel t = obj as MusicInfoModel;
                // Preview uses player instance 2. Save and Cancel stop that same instance, so
                // leaving the dialog ends any preview.
                if (!isTryPlay)
                {
                    isTryPlay = true;
                    // A row with a file path plays from disk. Otherwise it streams from its Url,
                    // and the name is passed along with it.
                    if (t.FilePath != null)
                        CMediaPlayer.GetInstace(2).PlayLocal(t.FilePath);
                    else
                        CMediaPlayer.GetInstace(2).PlayRemote(t.Url, t.Name);
                }
                else
                {
                    isTryPlay = false;
                    CMediaPlayer.GetInstace(2).Stop();
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog(ex, null);
            }

        }

        private void PerformMoveUpCommand(object obj)
        {
            if (Music == null)
            {
                return;
            }
            // Mirror of move-down: the selected row swaps with the one above it. For example,
            // [A,B,C] with C selected becomes [A,C,B]. The first row does not move.
            var index = Musics.IndexOf(Music);
            if (index == 0)
            {
                return;
            }
            var t = Musics[index - 1];
            var t1 = this.Music;
            var m = new ObservableCollection<MusicInfoModel>();
            for (int i = 0; i < Musics.Count; i++)
            {
                if (i == index)
                {
                    m.Add(t);
                }
                else if (i == index - 1)
                {
                    m.Add(t1);
                }
                else
                {
                    m.Add(Musics[i]);
                }
            }
            Musics = m;
        }

        private void PerformClearSelecteCommand(object obj)
        {
            foreach (var item in Musics)
            {
                item.IsChecked = false;
            }
            // Selection is cleared along with the checks, so move-up and move-down do nothing
            // until a row is selected again.
            Music = null;
        }

        private void PerfromSelecteAddCommand(object obj)
        {
            foreach (var item in Musics)
            {
                item.IsChecked = true;
            }
        }

        private void PerformAddImplCommand(object obj)
        {
            this.IsAddPopup = false;
            // "1" picks files, "2" a folder and "3" the online song window. Any other value only
            // closes the popup.
            var k = obj.ToString();
            if (k == "1")
            {
                PerformAddLocalCommand();
            }
            else if (k == "2")
            {
                PerformAddFolderCommand();
            }
            else if (k == "3")
            {
                PerformAddBrowserCommand();
            }

        }

        ObservableCollection<MusicInfoModel> _musics = new ObservableCollection<MusicInfoModel>();

        ObservableCollection<MusicInfoModel> _listBeforeSearch = new ObservableCollection<MusicInfoModel>();

        /// <summary>
        /// Reordering and the local and folder adds replace this whole collection, so any binding
        /// must follow the Musics property, not a single collection instance.
        /// </summary>
        public ObservableCollection<MusicInfoModel> Musics { get { return _musics; } set { _musics = value; OnPropertyChanged("Musics"); } }
        MusicInfoModel _music;

        /// <summary>
        /// The row the list has selected, used as the target for moving up and down.
        /// </summary>
        public MusicInfoModel Music { get { return _music; } set { _music = value; OnPropertyChanged("Music"); } }
        /// <summary>
        /// 添加本地音乐
        /// </summary>
        private void PerformAddLocalCommand()
        {
            try
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.Multiselect = true;
                fileDialog.Title = "file";
                // Multiple files from the mp3, wav and mp4 types can be chosen at once.
                fileDialog.Filter = "文件(*.mp3,*.wav,*.mp4)|*.mp3;*.wav;*.mp4;";
                if (fileDialog.ShowDialog().Value)
                {
                    var files = fileDialog.FileNames;
                    if (files != null && files.Length > 0)
                    {
                        ObservableCollection<MusicInfoModel> musics = new ObservableCollection<MusicInfoModel>();
                        int i = 0;
                        foreach (var path in files)
                        {
                            TimeSpan t = TimeSpan.Zero;
                            // Only the first ten files have their length read. Later ones get
                            // zero, shown as 00:00:00. For example, picking 12 files leaves the
                            // last two with no length, which the header then counts as zero.
                            if (i++ < 10)
                            {
                                t = MP3TimeReader.GetVoiceTime(path);
                            }
                            var str = t.ToString(@"hh\:mm\:ss");
                            var m = new MusicInfoModel()
                            {
                                IsLocalMusic = true,
                                FilePath = path,
                                IsChecked = true,
                                Name = GetFileNameFromPath(path),
                                Time = str,
                                Ts = t,

                            };
                            m.CheckChanged += OnCheckedChanged;
                            musics.Add(m);
                        }
                        // New files are put before the existing rows, then the whole list is
                        // replaced and the first new file is selected.
                        foreach (var item in Musics)
                        {
                            musics.Add(item);
                        }
                        Musics = musics;
                        SetHeaderContent();
                        Music = Musics.FirstOrDefault();
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure while reading files is shown to the user rather than thrown further.
                MessageBox.Show(ex.Message);
            }
        }

        private string GetFileNameFromPath(string filePath)
        {
            // Takes the text after the last backslash and drops everything from the last dot. For
            // example, C:\music\song.a.mp3 gives "song.a". Both callers pass paths with an audio
            // extension, so a dot is there.
            var v0 = filePath.Substring(filePath.LastIndexOf(@"\") + 1);
            var v1 = v0.Substring(0, v0.LastIndexOf("."));
            return v1;
        }

        /// <summary>
        /// 添加本地文件夹
        /// </summary>
        private void PerformAddFolderCommand()
        {
            try
            {
                // This is the Windows Forms folder dialog, so its result is checked against the
                // Windows Forms DialogResult.
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                dialog.Description = "请选文件夹";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (string.IsNullOrEmpty(dialog.SelectedPath))
                    {
                        return;
                    }
                    // Subfolders are searched as well. The suffix check is case-sensitive and
                    // allows only .mp3 and .wav, so a file named X.MP3 or an mp4 is not added from
                    // a folder.
                    var files = (from s in Directory.EnumerateFiles(dialog.SelectedPath, "*.*", SearchOption.AllDirectories)
                                 where s.EndsWith(".mp3") || s.EndsWith(".wav")
                                 select s).ToList();
                    if (files != null && files.Count > 0)
                    {
                        ObservableCollection<MusicInfoModel> musics = new ObservableCollection<MusicInfoModel>();
                        int i = 0;
                        foreach (var path in files)
                        {
                            TimeSpan t = TimeSpan.Zero;
                            // The same ten-file limit on reading length applies here, and new rows
                            // are again put before the existing ones.
                            if (i++ < 10)
                            {
                                t = MP3TimeReader.GetVoiceTime(path);
                            }
                            var str = t.ToString(@"hh\:mm\:ss");
                            var m = new MusicInfoModel()
                            {
                                IsLocalMusic = true,
                                FilePath = path,
                                IsChecked = true,
                                Name = GetFileNameFromPath(path),
                                Time = str,
                                Ts = t,

                            };
                            m.CheckChanged += OnCheckedChanged;
                            musics.Add(m);
                        }
                        foreach (var item in Musics)
                        {
                            musics.Add(item);
                        }
                        Musics = musics;
                        Music = Musics.FirstOrDefault();
                        SetHeaderContent();
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 添加网络歌曲
        /// </summary>
        private void PerformAddBrowserCommand()
        {
            AddOnlineMusicWindow window = new AddOnlineMusicWindow();

            var result = window.ShowDialog();
            // Only an explicit false stops here. The checked songs are then read from the closed
            // window's view model.
            if (result == false)
            {
                return;
            }
            var vm = window.DataContext as AddOnlineMusicWindowVM;
            List<MusicInfoModel> datas = new List<MusicInfoModel>();
            foreach (var item in vm.MusicInfoModels)
            {
                if (item.IsChecked)
                {
                    datas.Add(item);
                }
            }
            datas.ForEach(i =>
            {
                // Fresh rows are built, so the online window's own objects are not shared. Ts is
                // not copied, and the length calculation falls back to parsing Time.
                var m = new MusicInfoModel()
                {
                    FilePath = i.FilePath,
                    Id = i.Id,
                    Name = i.Name,
                    IsChecked = true,
                    IsLocalMusic = false,
                    Url = i.Url,
                    Time = i.Time,
                };
                m.CheckChanged += OnCheckedChanged;
                // Online songs are added to the end of the current collection, unlike local adds,
                // which go to the front.
                Musics.Add(m);
            });
            Music = Musics.FirstOrDefault();
            SetHeaderContent();
        }


        /// <summary>
        /// 保存
        /// </summary>
        private void PerformSaveCommand(object obj)
        {
            // Preview is stopped before any check, so a preview ends even when saving is refused.
            CMediaPlayer.GetInstace(2).Stop();
            // An expired-membership Version offers the purchase window, and saving is refused
            // either way.
            if ("会员到期".Equals(Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "您的会员已到期", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    BuyWindow win = new BuyWindow();
                    win.ShowDialog();
                }
                return;
            }
            // For a registered install, a verification reply that does not contain "success"
            // blocks saving.
            if (Settings.Default.isRegistered&&OperateHttpWeb.Verification().IndexOf("success") == -1)
            {
                MessageBox.Show("您已经退出登录，请重新注册");
                return;
            }
            // GenerateValue rebuilds musicList from scratch, so pressing Save again after a failed
            // check does not duplicate songs.
            GenerateValue();
            if (Value == null)
            {
                MessageBox.Show("系统错误", "错误");
                return;
            }
            if (string.IsNullOrEmpty(Value.Title))
            {
                MessageBox.Show("请输入任务名称", "错误");
                return;
            }
            // The weekday flags checked here are the ones on Value.ExecutePlanInfo, not this view
            // model's Weeks array.
            if (!Value.ExecutePlanInfo.Weeks.Any(i => i))
            {
                MessageBox.Show("请至少勾选一天", "错误");
                return;
            }
            if (Value.IsLocal)
            {
                if (Value.Music == null || Value.Music.musicList == null || Value.Music.musicList.Count == 0)
                {
                    MessageBox.Show("请至少选择一首歌曲", "错误");
                    return;
                }
            }
            // Detail is the first song's name, and "等N首歌曲" is added when there are more. With no
            // songs it becomes null.
            Value.Detail = Value.Music.musicList.FirstOrDefault()?.name;
            if (Value.Music.musicList.Count > 1)
            {
                Value.Detail = Value.Detail + String.Format("等{0}首歌曲", Value.Music.musicList.Count);
            }

            // Both times are turned into seconds within the day. For example, a start of 08:00:00
            // is 28800, and an end of 07:59:59, 28799, is refused. Equal times are refused too.
            int cs = Value.ExecutePlanInfo.StartTime.Hour * 3600 + Value.ExecutePlanInfo.StartTime.Minute * 60 + Value.ExecutePlanInfo.StartTime.Second;
            int be = Value.ExecutePlanInfo.EndTime.Hour * 3600 + Value.ExecutePlanInfo.EndTime.Minute * 60 + Value.ExecutePlanInfo.EndTime.Second;
            if (cs >= be)
            {
                MessageBox.Show("开始时间必须小于结束时间");
                return;
            }
            try
            {
                // The passed view's window is treated as a DailyTaskWindow. It receives the model
                // and closes with a true result. Any failure here is ignored, so the dialog simply
                // stays open.
                var win = Window.GetWindow(obj as AddNewMusicTaskWindow) as DailyTaskWindow;
                win.boardcastTaskModel = this._value;
                win.DialogResult = true;
                win.Close();
            }
            catch { }
        }

        private void GenerateValue()
        {
            Value.IsTone = false;
            // The song list is replaced by only the checked rows, in their current order. Type "0"
            // is local and "1" is remote, matching how the constructor reads them.
            Value.Music.musicList = new List<AudioModel>();
            Value.Music.playOrder = PlayMode;
            foreach (var item in Musics)
            {
                if (item.IsChecked)
                {
                    string t = "1";
                    if (item.IsLocalMusic)
                    {
                        t = "0";
                    }
                    // len is stored as whole seconds parsed from the row's Time string, and
                    // timeSpan keeps the exact Ts.
                    Value.Music.musicList.Add(new AudioModel() { type = t, id = item.Id, name = item.Name, path = item.FilePath, url = item.Url, len = MP3TimeReader.GetIntergerLens(item.Time).ToString(), timeSpan = item.Ts });
                }
            }

            // The weather enum becomes the stored text that the constructor maps back. All and any
            // other value become "全天候".
            string weather = "全天候";
            if (Weather == Weather.Fine)
            {
                weather = "仅晴天";
            }
            else if (Weather == Weather.Cloudy)
            {
                weather = "仅阴天";
            }
            Value.Weather = weather;
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void PerformCancelCommand(object obj)
        {
            try
            {
                // Stops the preview and closes the host window with a false result. Errors are
                // ignored, the same as in save.
                CMediaPlayer.GetInstace(2).Stop();
                var win = Window.GetWindow(obj as AddNewMusicTaskWindow) as DailyTaskWindow;
                win.DialogResult = false;
                win.Close();
            }
            catch { }
        }

        #endregion
    }

}
