/*
 * A view model for a dialog that creates or edits one text-to-speech broadcast task, which it
 * keeps in Value. The constructor fills the voice, background, repeat, tooltip and priority lists,
 * then applies either default selections or the values of the task passed in. The StartTime,
 * EndTime and Interval setters each recompute the selected repeat count from the span between the
 * two times. Trial play copies the selections into Value, synthesizes and mixes the speech on a
 * background thread in doDub, plays the result, and moves EndTime to cover the audio. Save
 * validates Value, needs a successful trial play first, and hands Value to the hosting
 * DailyTaskWindow; membership checks read from application settings gate both trial play and save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using Aliyun.OSS.Samples;
using ZenvaLio.windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using sing_broadcast.Command;
using sing_broadcast.Model;
using elteNia;
using elteNia.business;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;
using elteNia.windows;
namespace sing_broadcast.ViewModel
{
    /// <summary>
    /// Every setter raises OnPropertyChanged with a literal property name, so renaming a property
    /// means changing that string as well.
    /// </summary>
    public class AddNewVoiceTaskWindowVM : ViewModelBase
    {
        #region Props

        /// <summary>
        /// In edit mode this is the caller's own task object (assigned at the end of the
        /// constructor), so GenerateValue and Save change that object directly.
        /// </summary>
        private BoardcastTaskModel _value;
        private Weather _weather;
        private string _msg;
        /// <summary>
        /// The StartTime and EndTime setters store the new value here before they recompute the
        /// repeat count.
        /// </summary>
        private TimeSpan startTime;
        private TimeSpan endTime;
        /// <summary>
        /// Stays 0 until the Interval setter first runs; the recompute methods check for that and
        /// skip, which keeps them quiet during construction.
        /// </summary>
        private int interval;
        private List<string> _prioritys;
        /// <summary>
        /// Display names in the same order as _voicePersons; changeSpeedPitch relies on matching
        /// indexes between the two lists.
        /// </summary>
        private List<string> _voicePerson;
        private string _voicePersonSelected;
        private List<string> _voiceBackground;
        private string _voiceBackgroundSelected;
        private List<string> _voiceRepeatCount;
        private string _voiceRepeatCountSelected;
        private List<string> _voiceTooltip;
        private string _voiceTooltipSelected;
        /// <summary>
        /// Starting value only; selecting a voice replaces it with that voice's stored speed.
        /// </summary>
        private int _voiceSpeed = 50;
        private int _voiceTone = 50;
        private string _priority;
        /// <summary>
        /// One entry per row of App.fyr, built once in the constructor: Id from column 0, display
        /// name from column 1.
        /// </summary>
        private List<PronounceSettingModel> _voicePersons;
        /// <summary>
        /// Replaced by each successful trial play; the stop command only reaches the player created
        /// last.
        /// </summary>
        private SoundPlayer mediaPlaer;
        /// <summary>
        /// Set by the background synthesis in GenerateToneFile; Save refuses to continue while it
        /// is false.
        /// </summary>
        private bool isPlay = false;
        public Weather Weather
        {
            get
            {
                return _weather;
            }

            set
            {
                _weather = value;
                OnPropertyChanged("Weather");
            }
        }



        public BoardcastTaskModel Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string Msg
        {
            get
            {
                return _msg;
            }

            set
            {
                _msg = value;
                OnPropertyChanged("Msg");
            }
        }

        public TimeSpan StartTime
        {
            get
            {
                return startTime;
            }

            set
            {
                startTime = value;
                // changeStartTime gets the new start, while the end comes from the stored EndTime.
                changeStartTime(value);
                OnPropertyChanged("StartTime");
            }
        }
        /// <summary>
        /// Recomputes the repeat count as whole minutes between start and end divided by the
        /// interval, and stores it as the selected repeat text.
        /// </summary>
        private void changeStartTime(TimeSpan value)
        {
            // The Interval setter never stores less than 1, so this return only happens while the
            // interval field still has its default 0.
            if (Interval < 1)
            {
                return;
            }
            var count = 1;
            // Both times are placed on today's date so that subtracting them gives a plain signed
            // span within one day.
            var startTime = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day, value.Hours, value.Minutes, value.Seconds);
            var endTime = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day, EndTime.Hours, EndTime.Minutes, EndTime.Seconds);
            var totalTime = endTime.Subtract(startTime);
            // The cast happens before the division, so this is integer division: 08:00:00 to
            // 09:00:00 with Interval 15 gives 60 / 15 = 4, and a 7.9-minute span with Interval 5
            // gives 7 / 5 = 1.
            count = (int)totalTime.TotalMinutes / Interval;
            // An end time before the start gives a negative count, and a span shorter than one
            // interval gives 0; both become 1.
            if (count < 1)
            {
                count = 1;
            }
            // The result, such as "4遍", replaces the current selection even when that text is not
            // one of the VoiceRepeatCount entries.
            VoiceRepeatCountSelected = string.Format("{0}遍", count);
        }

        public TimeSpan EndTime
        {
            get
            {
                return endTime;
            }

            set
            {
                endTime = value;
                changeEndTime(value);
                OnPropertyChanged("EndTime");
            }
        }
        /// <summary>
        /// Same calculation as changeStartTime, using the new end and the stored StartTime.
        /// </summary>
        private void changeEndTime(TimeSpan value)
        {
            if (Interval < 1)
            {
                return;
            }
            var count = 1;
            var startTime = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day, StartTime.Hours, StartTime.Minutes, StartTime.Seconds);
            var endTime = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day, value.Hours, value.Minutes, value.Seconds);
            var totalTime = endTime.Subtract(startTime);
            count = (int)totalTime.TotalMinutes / Interval;
            if (count < 1)
            {
                count = 1;
            }
            VoiceRepeatCountSelected = string.Format("{0}遍", count);
        }

        public int Interval
        {
            get
            {
                return interval;
            }

            set
            {
                // Values below 1, including 0 and negatives, are stored as 1. This keeps the
                // divisor in the recompute methods from being zero.
                if (value < 1)
                {
                    value = 1;
                }
                interval = value;
                changeInterval(value);
                OnPropertyChanged("Interval");
            }
        }

        /// <summary>
        /// Same calculation with the new interval as the divisor; the guard cannot trigger through
        /// the setter because of the clamp.
        /// </summary>
        private void changeInterval(int value)
        {
            if (value < 1)
            {
                return;
            }
            var count = 1;
            var startTime = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day, StartTime.Hours, StartTime.Minutes, StartTime.Seconds);
            var endTime = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day, EndTime.Hours, EndTime.Minutes, EndTime.Seconds);
            var totalTime = endTime.Subtract(startTime);
            count = (int)totalTime.TotalMinutes / value;
            if (count < 1)
            {
                count = 1;
            }
            VoiceRepeatCountSelected = string.Format("{0}遍", count);
        }

        public List<string> Prioritys
        {
            get
            {
                return this._prioritys;
            }
            set
            {
                this._prioritys = value;
                this.OnPropertyChanged("Prioritys");
            }
        }

        public List<string> VoicePerson
        {
            get
            {
                return this._voicePerson;
            }
            set
            {
                this._voicePerson = value;
                this.OnPropertyChanged("VoicePerson");
            }
        }

        public string VoicePersonSelected
        {
            get
            {
                return this._voicePersonSelected;
            }
            set
            {
                _voicePersonSelected = value;
                // Loads the speed and pitch stored for the chosen voice before the change
                // notification goes out.
                changeSpeedPitch(value);
                this.OnPropertyChanged("VoicePersonSelected");
            }
        }

        /// <summary>
        /// Finds the voice by its position in the name list and takes the model at the same
        /// position in _voicePersons.
        /// </summary>
        private void changeSpeedPitch(string name)
        {
            try
            {
                // For an unknown or null name, IndexOf returns -1 and ElementAt throws; the empty
                // catch then leaves VoiceSpeed and VoiceTone as they were.
                var index = _voicePerson.IndexOf(name);
                var model = _voicePersons.ElementAt(index);
                VoiceSpeed = model.speed;
                VoiceTone = model.pitch;
            }
            catch
            {

            }
        }

        public int VoiceSpeed
        {
            get
            {
                return this._voiceSpeed;
            }
            set
            {
                this._voiceSpeed = value;
                this.OnPropertyChanged("VoiceSpeed");
            }
        }

        public int VoiceTone
        {
            get
            {
                return this._voiceTone;
            }
            set
            {
                this._voiceTone = value;
                this.OnPropertyChanged("VoiceTone");
            }
        }

        public List<string> VoiceBackground
        {
            get
            {
                return this._voiceBackground;
            }
            set
            {
                this._voiceBackground = value;
                this.OnPropertyChanged("VoiceBackground");
            }
        }

        public string VoiceBackgroundSelected
        {
            get
            {
                return this._voiceBackgroundSelected;
            }
            set
            {
                this._voiceBackgroundSelected = value;
                this.OnPropertyChanged("VoiceBackgroundSelected");
            }
        }

        public List<string> VoiceRepeatCount
        {
            get
            {
                return this._voiceRepeatCount;
            }
            set
            {
                this._voiceRepeatCount = value;
                this.OnPropertyChanged("VoiceRepeatCount");
            }
        }

        public string VoiceRepeatCountSelected
        {
            get
            {
                return this._voiceRepeatCountSelected;
            }
            set
            {
                this._voiceRepeatCountSelected = value;
                this.OnPropertyChanged("VoiceRepeatCountSelected");
            }
        }

        public List<string> VoiceTooltip
        {
            get
            {
                return this._voiceTooltip;
            }
            set
            {
                this._voiceTooltip = value;
                this.OnPropertyChanged("VoiceTooltip");
            }
        }

        public string VoiceTooltipSelected
        {
            get
            {
                return this._voiceTooltipSelected;
            }
            set
            {
                this._voiceTooltipSelected = value;
                this.OnPropertyChanged("VoiceTooltipSelected");
            }
        }

        /// <summary>
        /// Seven day flags. Save checks Value.ExecutePlanInfo.Weeks, not this array.
        /// </summary>
        private bool[] _weeks = new bool[7];
        public bool[] Weeks
        {
            get
            {
                return _weeks;
            }
            set
            {
                _weeks = value;
                OnPropertyChanged("Weeks");
            }
        }

        public string Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
                OnPropertyChanged("Priority");
            }
        }
        #endregion

        #region 构造器
        /// <summary>
        /// A null model means a new task with defaults; otherwise the task's stored selections and
        /// times are loaded and the task itself becomes Value.
        /// </summary>
        public AddNewVoiceTaskWindowVM(BoardcastTaskModel model)
        {
            _voicePersons = new List<PronounceSettingModel>();
            // App.fyr is used as a two-column rectangular array, so half its total element count
            // is the row count: 20 elements give 10 voices.
            var speakerInfoLen = App.fyr.Length / 2;
            // On Windows versions below 6, the prefix is removed from the ids in the shared
            // App.fyr array itself. Later constructions find nothing more to remove, and the
            // prefix check in GenerateToneFile never matches there.
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                for (int i = 0; i < speakerInfoLen; i++)
                {
                    App.fyr[i, 0] = App.fyr[i, 0].Replace("WebTTSWS_", "");
                }
            }
            for (int i = 0; i < speakerInfoLen; i++)
            {
                var item = new PronounceSettingModel();
                item.Id = App.fyr[i, 0];
                item.PronouncePeroson = App.fyr[i, 1];
                _voicePersons.Add(item);
            }


            // Default weather; the edit branch only changes it when the stored text matches one of
            // its three strings.
            Weather = Weather.All;
            // Select keeps the order, which gives the index match that changeSpeedPitch relies on.
            VoicePerson = _voicePersons.Select(q => q.PronouncePeroson).ToList();
            VoiceBackground = new List<string>() { "无", "保持背景音乐", "轻柔背景音乐", "动感背景音乐", "节奏背景音乐", "打烊背景音乐" };
            VoiceRepeatCount = new List<string>() { "1遍", "2遍", "5遍", "10遍", "∞遍(根据时间跟间隔自动计算)" };
            VoiceTooltip = new List<string>() { "无", "机场提示音", "经典提示音" };
            Prioritys = new List<string>() { "一级", " 二级", "三级", "四级", "五级" };

            // A blank task used for new entries; the edit branch replaces it with the passed
            // model.
            Value = new BoardcastTaskModel();
            if (model == null)
            {
                // Choosing the first voice also loads its speed and pitch through the setter.
                VoicePersonSelected = VoicePerson.FirstOrDefault();
                VoiceBackgroundSelected = VoiceBackground.FirstOrDefault();
                VoiceRepeatCountSelected = VoiceRepeatCount.FirstOrDefault();
                VoiceTooltipSelected = VoiceTooltip.FirstOrDefault();
                Priority = Prioritys.FirstOrDefault();
                // This end time only lasts until Save, which writes EndTime into the plan.
                Value.ExecutePlanInfo.EndTime.TS = new TimeSpan(23, 59, 59);
                Value.Volume = 100;
                // StartTime and EndTime are set while the interval field is still 0, so neither
                // recomputes; Interval = 1 then does. At 10:15:30 this gives a one-minute span and
                // "1遍".
                StartTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                // The TimeSpan constructor carries a minute value of 60 into the hours, so
                // 10:59:30 gives an end of 11:00:30.
                EndTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute + 1, DateTime.Now.Second);
                Interval = 1;
            }
            else
            {
                // Edit mode: each selection is restored from the saved voice info of the task.
                VoiceBackgroundSelected = model.VoiceInfo.VoiceBackground;
                // The selection setter loads speed and pitch from the matching
                // PronounceSettingModel, so the values saved in the model are restored after it.
                VoicePersonSelected = model.VoiceInfo.VoicePerson;
                int speed, tone;
                // Speed and pitch are stored as strings; if either one fails to parse, both keep
                // the values loaded for the selected voice.
                if (int.TryParse(model.VoiceInfo.VoiceSpeed, out speed) && int.TryParse(model.VoiceInfo.VoiceTone, out tone))
                {
                    VoiceSpeed = speed;
                    VoiceTone = tone;
                }
                // Replaced a few lines later: when Interval is assigned, the interval field
                // changes from 0, and the repeat count is recomputed from the times.
                VoiceRepeatCountSelected = model.VoiceInfo.VoiceRepeatCount;
                VoiceTooltipSelected = model.VoiceInfo.VoiceTooltip;
                Priority = model.Priority;
                StartTime = model.ExecutePlanInfo.StartTime.TS;
                EndTime = model.ExecutePlanInfo.EndTime.TS;
                Interval = model.ExecutePlanInfo.Interval;
                // Value is assigned after the times, so the plan fields of the model stay
                // untouched until Save copies StartTime, EndTime and Interval back.
                Value = model;
                // Reverses the weather strings that GenerateValue writes; any other text keeps
                // Weather.All.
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
        }

        #endregion

        #region command

        /// <summary>
        /// Each getter returns a new command object on every read; the commands keep no state
        /// between uses.
        /// </summary>
        public DelegateCommand2 SaveCommand
        {
            get
            {
                return new DelegateCommand2(PerformSaveCommand);
            }
        }

        public DelegateCommand2 CancelCommand
        {
            get
            {
                return new DelegateCommand2(PerformCancelCommand);
            }
        }

        public DelegateCommand2 VoiceTemplateCommand
        {
            get
            {
                return new DelegateCommand2(PerformVoiceTemplateCommand);
            }
        }

        public DelegateCommand2 TryPlayCommand
        {
            get
            {
                return new DelegateCommand2(PerformTryPlayCommand);
            }
        }

        public DelegateCommand2 StopPlayCommand
        {
            get
            {
                return new DelegateCommand2(PerformStopPlayCommand);
            }
        }

        public DelegateCommand2 TwoPlayCommand
        {
            get
            {
                return new DelegateCommand2(PerformTwoPlayCommand);
            }
        }

        //选择语音文件
        public DelegateCommand2 ChooseVoiceFileCommand
        {
            get
            {
                return new DelegateCommand2(PerformChooseVoiceFileCommand);
            }
        }

        public DelegateCommand2 JiSuanCommand
        {
            get
            {
                return new DelegateCommand2(PerformJiSuanCommand);
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Opens the template picker as a modal dialog; a confirmed choice replaces the whole
        /// broadcast text.
        /// </summary>
        private void PerformVoiceTemplateCommand(object obj)
        {
            try
            {
                var window = new TextTemplateWindow();
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                var result = window.ShowDialog();
                if (result == true)
                {
                    Value.Text = window.TemplateContent;
                    // Assigning Value to itself raises the change notification so bindings reading
                    // Value.Text refresh.
                    Value = Value;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误");
            }
        }

        /// <summary>
        /// The checks run in this order: expired membership, then non-"高级版" edition, then server
        /// verification for registered users, then text length. The first check that fails shows
        /// its prompt and stops the trial play.
        /// </summary>
        private void PerformTryPlayCommand(object obj)
        {
            if ("会员到期".Equals(elteNia.Properties.Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "您的会员已到期", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var window = new BuyWindow();
                    window.ShowDialog();
                }
                return;
            }
            if (!"高级版".Equals(elteNia.Properties.Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "语音播报必须开通会员才能使用", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    var rgstrWindow = new RegisterWindow();
                    rgstrWindow.ShowDialog();
                }
                return;
            }
            if (elteNia.Properties.Settings.Default.isRegistered)
            {
                // Any server answer that does not contain "success" is treated as logged out.
                if (OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
            }
            // The limit applies to the text with outer whitespace removed, so 800 characters plus
            // trailing spaces still passes.
            if (Value.Text.Trim().Length > 800)
            {
                MessageBox.Show("每次不能超过800字");
                return;
            }
            // The voice selections must be copied into Value first, because GenerateToneFile reads
            // the voice id from Value.VoiceInfo.
            GenerateValue();

            GenerateToneFile();
        }

        /// <summary>
        /// Builds the synthesis parameters from the current text and voice settings, then
        /// synthesizes, plays and measures the audio off the UI thread.
        /// </summary>
        private void GenerateToneFile()
        {
            var startText = Value.Text;
            var start = new KDXFText2SoundParamter();
            start.Voice_name = Value.VoiceInfo.VoicePersonId;
            start.Speed = VoiceSpeed;
            start.Volume = 100;
            start.Pitch = VoiceTone;
            int totalVolume = 100;
            // Only voices whose id keeps this prefix get the bracketed pauses rewritten to the
            // (pN) millisecond form: "[1秒]" becomes "(p1000)" and "[0.5秒]" becomes "(p500)".
            if (start.Voice_name.StartsWith("WebTTSWS_"))
            {
                startText = startText.Replace("[1秒]", "(p1000)").Replace("[0.5秒]", "(p500)");
            }
            start.Ptext = startText;
            // Stays null, so the mix receives no background file.
            string bgFileName = null;
            var action = new Action(() =>
            {
                // 100 and 40 go to doDub as the two background volumes, and totalVolume 100 skips
                // its volume boost step.
                var tmpVoice = doDub(start, 100, 40, bgFileName, totalVolume);
                Value.TonePath = tmpVoice;
                // Save only checks this flag, so it is set once the tone file exists.
                isPlay = tmpVoice != null;
                if (tmpVoice == null)
                {
                    return;
                }
                mediaPlaer = new SoundPlayer();
                mediaPlaer.SoundLocation = tmpVoice;
                mediaPlaer.Play();
                // The measured length sets the end time: a 12.4 s clip starting at 08:00:00 ends
                // at 08:00:13.4. The EndTime setter then recomputes the repeat count, which is 1
                // for any span under one interval.
                var timeSpan = MP3TimeReader.GetVoiceTime(tmpVoice);
                EndTime = StartTime.Add(timeSpan).Add(TimeSpan.FromSeconds(1));
            });
            // BeginInvoke on a delegate queues the lambda on a thread-pool thread, so the dialog
            // stays responsive; the lambda then writes Value, isPlay and EndTime from that thread.
            action.BeginInvoke(null, null);
        }

        //获取整个语音的内容
        private string getEndText(string voiceText)
        {
            // Example: with tooltip "经典提示音" and text "欢迎", the result is "[经典提示音]欢迎"; with "无" it
            // is just "欢迎".
            var endText = string.Empty;
            //选择播音提示
            if (!"无".Equals(Value.VoiceInfo.VoiceTooltip))
            {
                endText += $"[{Value.VoiceInfo.VoiceTooltip}]";
            }
            endText += voiceText;
            return endText;
        }

        /// <summary>
        /// Stops only the player from the latest trial play; it does nothing before any playback
        /// has started.
        /// </summary>
        private void PerformStopPlayCommand(object obj)
        {
            if (mediaPlaer != null)
            {
                mediaPlaer.Stop();
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows a message and returns: expired
        /// membership, text length, the required fields, at least one day, start before end,
        /// edition, server verification, and finally a completed trial play.
        /// </summary>
        private void PerformSaveCommand(object obj)
        {
            if ("会员到期".Equals(elteNia.Properties.Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "您的会员已到期", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var window = new BuyWindow();
                    window.ShowDialog();
                }
                return;
            }
            if (Value.Text.Trim().Length > 800)
            {
                MessageBox.Show("每次不能超过800字");
                return;
            }
            // Runs before the field checks, so the checks see the current selections.
            GenerateValue();
            if (Value == null)
            {
                MessageBox.Show("系统错误", "错误");
                return;
            }
            if (string.IsNullOrEmpty(Value.Title))
            {
                MessageBox.Show("请输入任务标题", "错误");
                return;
            }
            if (string.IsNullOrEmpty(Value.Text))
            {
                MessageBox.Show("请输入播音内容", "错误");
                return;
            }
            // Reads the day flags stored on the plan itself.
            if (!Value.ExecutePlanInfo.Weeks.Any(item => item == true))
            {
                MessageBox.Show("请至少勾选一天", "错误");
                return;
            }
            // The plan only receives the dialog's times and interval here, at save time.
            Value.ExecutePlanInfo.StartTime.TS = StartTime;
            Value.ExecutePlanInfo.EndTime.TS = EndTime;
            Value.ExecutePlanInfo.Interval = Interval;
            // Times become seconds since midnight: 08:30:15 gives 8*3600 + 30*60 + 15 = 30615. An
            // equal start and end is rejected as well as a reversed pair.
            var startSec = Value.ExecutePlanInfo.StartTime.Hour * 3600 + Value.ExecutePlanInfo.StartTime.Minute * 60 + Value.ExecutePlanInfo.StartTime.Second;
            var endSec = Value.ExecutePlanInfo.EndTime.Hour * 3600 + Value.ExecutePlanInfo.EndTime.Minute * 60 + Value.ExecutePlanInfo.EndTime.Second;
            if (startSec >= endSec)
            {
                MessageBox.Show("开始时间必须小于结束时间");
                return;
            }
            if (!"高级版".Equals(elteNia.Properties.Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "语音播报必须开通会员才能使用", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    var rgstrWindow = new RegisterWindow();
                    rgstrWindow.ShowDialog();
                }
                return;
            }
            if (elteNia.Properties.Settings.Default.isRegistered)
            {
                if (OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
            }
            // isPlay becomes true only after a trial play produced a file, so a new task cannot be
            // saved before it has been heard once.
            if (!isPlay)
            {
                MessageBox.Show("请先试播，再保存");
                return;
            }

            try
            {
                PerformStopPlayCommand(null);
                // Finds the window that hosts the page passed as the command parameter and returns
                // the task through it; if that window is not a DailyTaskWindow, the exception is
                // swallowed and the dialog stays open.
                var window = Window.GetWindow(obj as ZenvaLio.pages.AddNewVoiceTaskWindow) as ZenvaLio.windows.DailyTaskWindow;
                window.boardcastTaskModel = _value;
                window.DialogResult = true;
                window.Close();
            }
            catch
            {

            }

        }

        /// <summary>
        /// Copies every dialog selection into Value. Both trial play and save rely on it, so they
        /// always read current choices.
        /// </summary>
        private void GenerateValue()
        {
            try
            {
                Value.IsTone = true;
                Value.VoiceInfo.VoiceBackground = VoiceBackgroundSelected;
                Value.VoiceInfo.VoicePerson = VoicePersonSelected;
                // GetVoicePersonId throws when the name matches no voice; the catch then leaves
                // this field and all later fields unset.
                Value.VoiceInfo.VoicePersonId = GetVoicePersonId(VoicePersonSelected);
                Value.VoiceInfo.VoiceRepeatCount = VoiceRepeatCountSelected;
                Value.VoiceInfo.VoiceSpeed = VoiceSpeed.ToString();
                Value.VoiceInfo.VoiceTone = VoiceTone.ToString();
                Value.VoiceInfo.VoiceTooltip = VoiceTooltipSelected;
                Value.Priority = Priority;

                //天气预报插入的文本
                var wv = "全天候";
                if (Weather == Weather.Fine)
                {
                    wv = "仅晴天";
                }
                else if (Weather == Weather.Cloudy)
                {
                    wv = "仅阴天";
                }


                Value.Weather = wv;
                // Any play order on the task's music part is cleared.
                if (!string.IsNullOrWhiteSpace(Value.Music.playOrder))
                {
                    Value.Music.playOrder = "";
                }

                // Detail is kept equal to the broadcast text.
                Value.Detail = Value.Text;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Synthesizes the text, mixes it with the optional background, copies the result to a
        /// unique file, records it in the "works" table and returns the path, or null after showing
        /// the error.
        /// </summary>
        private string doDub(KDXFText2SoundParamter fyrParam, int bgVolume, int bgVolume2, string bgFileName, int totalVolume)
        {
            try
            {
                // A new parameter object carries fixed synthesis settings, 16000 Hz sample rate,
                // gb2312 text encoding and Rdn 2, together with the caller's voice, speed, volume,
                // pitch and text.
                var info = new KDXFText2SoundParamter();
                info.Pitch = fyrParam.Pitch;
                info.Rdn = 2;
                info.Speed = fyrParam.Speed;
                info.Sample_rate = 16000;
                info.Text_encoding = "gb2312";
                info.Voice_name = fyrParam.Voice_name;
                info.Volume = fyrParam.Volume;
                info.Ptext = fyrParam.Ptext;

                var commonApplicationData = Config.commonApplicationData;
                //音频生成路径
                var text2wav = Path.Combine(commonApplicationData, "tts_sample.wav");

                var tts = new Text2Sound();
                // The caller's part list is copied so that the mix and the stored record use the
                // same parts.
                info.setAllPart(fyrParam.getAllPart());

                showMsg("开始配音...");
                tts.DoText2Sound(info);

                showMsg("开始配音...");
                var mp1 = new MixProperties();
                // The mix reads the synthesized speech from this fixed file, so each new synthesis
                // overwrites the previous one.
                mp1.FileName = text2wav;
                mp1.Volume = fyrParam.Volume;

                var mp2 = new MixProperties();
                mp2.FileName = bgFileName;
                mp2.Volume = bgVolume;
                mp2.Volume2 = bgVolume2;

                var msb = new MixSoundAndBackground(mp1, mp2);

                // Windows versions 6 and above use doMix; older versions use doMix4XP.
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    msb.doMix(info.getAllPart(), true, false);
                }
                else
                {
                    msb.doMix4XP(info.getAllPart(), true, false);
                }


                // A GUID in "N" format gives each result its own name under temp, so earlier
                // recordings are not replaced.
                var soundFile = Path.Combine(commonApplicationData, "temp\\out" + Guid.NewGuid().ToString("N") + ".wav");
                var soundFile2 = Path.Combine(commonApplicationData, "out.wav");
                // Boost factor is totalVolume * 4 / 100: 150 gives 6.0. The boosted copy replaces
                // out.wav only if FFmpeg produced it. GenerateToneFile passes 100, so this step is
                // skipped there.
                if (totalVolume > 100)
                {
                    var outFileName = Path.Combine(commonApplicationData, "out1.wav");
                    FFmpegUtil.increaseVolume(soundFile2, outFileName, totalVolume * 4.0f / 100);
                    if (File.Exists(outFileName))
                    {
                        File.Copy(outFileName, soundFile2, true);
                    }
                }

                // Copies out.wav to the new unique name; without an overwrite flag, an existing
                // target would throw into the catch below.
                File.Copy(soundFile2, soundFile);

                string partStr = JsonConvert.SerializeObject(info.getAllPart());
                // The stored title keeps at most 20 characters: a 30-character text becomes its
                // first 20 plus "...".
                string ttsTitle = info.Ptext.Length > 20 ? info.Ptext.Substring(0, 20) + "..." : info.Ptext;

                // Positional row values: output path, voice, speed, volume, pitch, Rdn, text,
                // background file, source tag, timestamp, status, title, serialized parts, an
                // empty field and both background volumes. Their order must match the table's
                // columns.
                SqLiteFactory.GetInstance().InsertValues("works", new string[]{soundFile,
                                                                    info.Voice_name,
                                                                    info.Speed.ToString(),
                                                                    info.Volume.ToString(),
                                                                    info.Pitch.ToString(),
                                                                    info.Rdn.ToString(),
                                                                    info.Ptext,
                                                                    bgFileName,
                                                                    "机器合成",
                                                                    DateTime.Now.ToLongDateString() + " "+ DateTime.Now.ToShortTimeString(),
                                                                    "完成",
                                                                    ttsTitle,
                                                                    partStr,
                                                                    "",
                                                                    bgVolume.ToString(),
                                                                    bgVolume2.ToString()

                                                                });

                showMsg("配音完成。");

                return soundFile;
            }
            catch (Exception ex)
            {
                showMsg("配音失败：" + ex.Message);
            }

            // Reached only after an exception; the caller then sees no tone file and isPlay stays
            // false.
            return null;
        }

        private void showMsg(string v)
        {
            // Runs Msg updates through the dispatcher of whichever thread calls this,
            // synchronously, at SystemIdle priority.
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                Msg = v;
            }), DispatcherPriority.SystemIdle);
        }

        private string GetVoicePersonId(string speakPerson)
        {
            // Matches by display name and takes the first hit, so duplicate names resolve to the
            // earlier voice; with no match, model is null and reading Id throws.
            var model = _voicePersons.Where(i => i.PronouncePeroson.Equals(speakPerson)).FirstOrDefault();
            return model.Id;
        }

        /// <summary>
        /// Stops any playback, then closes the hosting window with DialogResult false; a host of
        /// another type is ignored silently.
        /// </summary>
        private void PerformCancelCommand(object obj)
        {
            try
            {
                PerformStopPlayCommand(obj);
                var window = Window.GetWindow(obj as ZenvaLio.pages.AddNewVoiceTaskWindow) as ZenvaLio.windows.DailyTaskWindow;
                window.DialogResult = false;

                window.Close();
            }
            catch
            {

            }
        }

        private void PerformJiSuanCommand(object obj)
        {
            try
            {
                // Recomputes the end time from the existing tone file; with no tone path or an
                // unreadable file, the exception is swallowed and EndTime is unchanged.
                var timeSpan = MP3TimeReader.GetVoiceTime(Value.TonePath);
                EndTime = StartTime.Add(timeSpan).Add(TimeSpan.FromSeconds(1));
            }
            catch
            {

            }
        }

        //选择语音文件
        private void PerformChooseVoiceFileCommand(object obj)
        {
            // Opens a single-selection picker limited to mp3 and wav files; only exceptions from
            // opening it are reported.
            try
            {
                var openFileDialog = new OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "file";
                openFileDialog.Filter = "文件(*.mp3,*.wav)|*.mp3;*.wav;";
                openFileDialog.ShowDialog();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void PerformTwoPlayCommand(object obj)
        {
            try
            {
                // Switches the text between plain and two-speaker form: text that already has
                // speaker labels is flattened, and other text gets labels.
                var text = string.Empty;
                var voiceText = Value.Text;
                // Matches the female and male speaker labels, each followed by a full-width colon.
                Regex regex = new Regex(@"\[女\]：|\[男\]：", RegexOptions.IgnoreCase);
                if (regex.IsMatch(voiceText))
                {
                    // Each label becomes "。", "\n。" is collapsed, and one leading "。" is dropped:
                    // "[女]：你好\n[男]：再见" becomes "你好。再见".
                    text = regex.Replace(voiceText, "。");
                    text = text.Replace("\n。", "。");
                    if (text.StartsWith("。"))
                    {
                        text = text.Substring(1);
                    }
                }
                else
                {
                    char[] separator = new char[] { ',', '?', ';', '!', '，', '。', '？', '！', '；', ' ' };
                    // Splits on ASCII and full-width punctuation and on spaces; line breaks are
                    // not separators, so they stay inside segments unless a segment is only a line
                    // break.
                    var segments = voiceText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    int index = 0;
                    foreach (var item in segments)
                    {
                        if ("\r\n" == item || "\n" == item)
                        {
                            continue;
                        }
                        //判断男女声
                        var pName = "[男]：";
                        // Labels alternate starting with female: "你好，世界" becomes
                        // "[女]：你好\n[男]：世界\n". Skipped line-break segments do not advance the
                        // alternation.
                        if (index % 2 == 0)
                        {
                            pName = "[女]：";
                        }
                        text = text + pName + item + "\n";
                        index++;
                    }
                }
                // Value.Text is changed in place, so the notification is raised by name for
                // bindings on Value.
                Value.Text = text;
                OnPropertyChanged("Value");
            }
            catch
            {

            }
        }

        #region 判断是否可用
        //判断语音人是否可用
        private bool GetVoicePersonUseable(string speakPerson)
        {
            // Voices with index below 16 return their own IsUseable flag. Others return it only
            // when the edition setting is "高级会员", and an unknown name ends in the catch and false.
            try
            {
                var model = _voicePersons.Where(i => i.PronouncePeroson.Equals(speakPerson)).FirstOrDefault();
                if (model.index < 16)
                {
                    return model.IsUseable;
                }
                else if ("高级会员".Equals(elteNia.Properties.Settings.Default.Version))
                {
                    return model.IsUseable;
                }
            }
            catch
            {

            }
            return false;
        }
        #endregion

        #endregion
    }

}
