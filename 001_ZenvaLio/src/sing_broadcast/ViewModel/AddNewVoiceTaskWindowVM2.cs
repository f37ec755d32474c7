/*
 * Backs a WPF dialog that creates or edits a timed voice-broadcast task. The constructor builds
 * the voice list from App.fyr, then either fills in defaults or copies an existing
 * BoardcastTaskModel into bindable properties. Changing StartTime, EndTime or Interval recomputes
 * the repeat-count text, and choosing a voice person loads its speed and pitch. GenerateValue
 * writes the selections back into Value; save and try-play both call it first. Save then validates
 * and closes the window passed as the command parameter, while try-play synthesizes audio on a
 * background delegate through doDub, records it via SqLiteFactory and plays it.
 */
using Newtonsoft.Json;
using sing_broadcast.Command;
using sing_broadcast.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using elteNia;
using elteNia.business;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;
using elteNia.Properties;

namespace sing_broadcast.ViewModel
{
    public class AddNewVoiceTaskWindowVM2 : ViewModelBase
    {

        /// <summary>
        /// The task being edited. Fields such as Title and Text are bound on it directly, while
        /// voice, time and priority selections live in separate properties until GenerateValue or
        /// save copies them in.
        /// </summary>
        private BoardcastTaskModel _value;

        private Weather _weather;

        private string _msg;

        /// <summary>
        /// Start, end and interval are edited here rather than on Value.ExecutePlanInfo, and save
        /// copies them back. The interval field starts at 0, so the repeat-count recount is skipped
        /// until Interval is first assigned.
        /// </summary>
        private TimeSpan startTime;
        private TimeSpan endTime;
        private int interval;
        private List<string> _prioritys;
        private List<string> _voicePerson;
        private string _voicePersonSelected;
        private List<string> _voiceBackground;
        private string _voiceBackgroundSelected;
        private List<string> _voiceRepeatCount;
        private string _voiceRepeatCountSelected;
        private List<string> _voiceTooltip;
        private string _voiceTooltipSelected;
        private string _priority;
        /// <summary>
        /// Parallel to _voicePerson: VoicePerson is projected from this list in the same order, so
        /// an index found in one list is used in the other.
        /// </summary>
        private List<PronounceSettingModel> _voicePersons;
        /// <summary>
        /// Defaults that apply until a voice person is selected or a saved task's values are
        /// restored.
        /// </summary>
        private int _voiceSpeed = 50;
        private int _voiceTone = 50;

        public Weather Weather
        {
            set
            {
                _weather = value;
                OnPropertyChanged("Weather");
            }
            get
            {
                return _weather;
            }
        }

        public BoardcastTaskModel Value
        {
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
            get
            {
                return _value;
            }
        }
        public string Msg
        {
            set
            {
                _msg = value;
                OnPropertyChanged("Msg");
            }
            get
            {
                return _msg;
            }
        }

        public TimeSpan StartTime
        {
            set
            {
                startTime = value;
                changeStartTime(value);
                OnPropertyChanged("StartTime");
            }
            get
            {
                return startTime;
            }
        }

        /// <summary>
        /// The repeat count is the whole minutes from start to end divided by Interval, truncated
        /// and at least 1. For example, 08:00:00 to 08:30:00 with Interval 5 gives 30 / 5 = 6, so
        /// "6遍"; 08:00 to 08:20 with Interval 7 gives 2.857, cast to 2. The resulting string need
        /// not be one of the VoiceRepeatCount entries.
        /// </summary>
        private void changeStartTime(TimeSpan value)
        {
            // Interval's setter never stores less than 1, so this returns early only while the
            // field still holds its initial 0, as during construction before Interval is assigned.
            if (Interval < 1)
            {
                return;
            }
            int count = 1;
            // Both times are placed on today's date only so that Subtract gives a signed span. An
            // end earlier than the start yields a negative count, which the clamp below turns into
            // 1.
            DateTime sTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Hours, value.Minutes, value.Seconds);
            DateTime eTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, EndTime.Hours, EndTime.Minutes, EndTime.Seconds);
            TimeSpan ts2 = eTime.Subtract(sTime);
            count = (int)(ts2.TotalMinutes / Interval);
            if (count < 1)
            {
                count = 1;

            }
            VoiceRepeatCountSelected = string.Format("{0}遍", count);
        }

        public TimeSpan EndTime
        {
            set
            {
                endTime = value;
                changeEndTime(value);
                OnPropertyChanged("EndTime");
            }
            get
            {
                return endTime;
            }
        }

        /// <summary>
        /// Same calculation as changeStartTime, using the new end time and the stored StartTime.
        /// </summary>
        private void changeEndTime(TimeSpan value)
        {
            if (Interval < 1)
            {
                return;
            }
            int count = 1;
            DateTime sTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, StartTime.Hours, StartTime.Minutes, StartTime.Seconds);
            DateTime eTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Hours, value.Minutes, value.Seconds);
            TimeSpan ts2 = eTime.Subtract(sTime);
            count = (int)(ts2.TotalMinutes / Interval);
            if (count < 1)
            {
                count = 1;
            }
            VoiceRepeatCountSelected = string.Format("{0}遍", count);
        }

        public int Interval
        {
            set
            {
                // Values below 1 are raised to 1, which also keeps the recount's division away
                // from zero.
                if (value < 1)
                {
                    value = 1;
                }
                interval = value;
                changeInterval(value);
                OnPropertyChanged("Interval");
            }
            get
            {
                return interval;
            }
        }

        /// <summary>
        /// Same recount as changeStartTime, but it divides by the new interval directly.
        /// </summary>
        private void changeInterval(int value)
        {
            if (value < 1)
            {
                return;
            }
            int count = 1;
            DateTime sTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, StartTime.Hours, StartTime.Minutes, StartTime.Seconds);
            DateTime eTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, EndTime.Hours, EndTime.Minutes, EndTime.Seconds);
            TimeSpan ts2 = eTime.Subtract(sTime);
            count = (int)(ts2.TotalMinutes / value);
            if (count < 1)
            {
                count = 1;
            }
            VoiceRepeatCountSelected = string.Format("{0}遍", count);
        }

        public List<string> Prioritys
        {
            set
            {
                _prioritys = value;
                OnPropertyChanged("Prioritys");
            }
            get
            {
                return _prioritys;
            }
        }

        public List<string> VoicePerson
        {
            set
            {
                _voicePerson = value;
                OnPropertyChanged("VoicePerson");
            }
            get
            {
                return _voicePerson;
            }
        }
        public string VoicePersonSelected
        {
            set
            {
                _voicePersonSelected = value;
                changeSpeedPitch(value);
                OnPropertyChanged("VoicePersonSelected");
            }
            get
            {
                return _voicePersonSelected;
            }
        }

        /// <summary>
        /// Finds the selected display name in _voicePerson and uses that index in _voicePersons to
        /// load speed and pitch. A name missing from the list gives index -1, so ElementAt throws
        /// and the catch leaves VoiceSpeed and VoiceTone unchanged.
        /// </summary>
        private void changeSpeedPitch(string name)
        {
            try
            {
                int index = _voicePerson.IndexOf(name);

                PronounceSettingModel model = _voicePersons.ElementAt(index);
                VoiceSpeed = model.speed;
                VoiceTone = model.pitch;
            }
            catch
            {

            }
        }

        public int VoiceSpeed
        {
            set
            {
                _voiceSpeed = value;
                OnPropertyChanged("VoiceSpeed");
            }
            get
            {
                return _voiceSpeed;
            }
        }

        public int VoiceTone
        {
            set
            {
                _voiceTone = value;
                OnPropertyChanged("VoiceTone");
            }
            get
            {
                return _voiceTone;
            }
        }

        public List<string> VoiceBackground
        {
            set
            {
                _voiceBackground = value;
                OnPropertyChanged("VoiceBackground");
            }
            get
            {
                return _voiceBackground;
            }
        }
        public string VoiceBackgroundSelected
        {
            set
            {
                _voiceBackgroundSelected = value;
                OnPropertyChanged("VoiceBackgroundSelected");
            }
            get
            {
                return _voiceBackgroundSelected;
            }
        }

        public List<string> VoiceRepeatCount
        {
            set
            {
                _voiceRepeatCount = value;
                OnPropertyChanged("VoiceRepeatCount");
            }
            get
            {
                return _voiceRepeatCount;
            }
        }
        public string VoiceRepeatCountSelected
        {
            set
            {
                _voiceRepeatCountSelected = value;
                OnPropertyChanged("VoiceRepeatCountSelected");
            }
            get
            {
                return _voiceRepeatCountSelected;
            }
        }

        public List<string> VoiceTooltip
        {
            set
            {
                _voiceTooltip = value;
                OnPropertyChanged("VoiceTooltip");
            }
            get
            {
                return _voiceTooltip;
            }
        }
        public string VoiceTooltipSelected
        {
            set
            {
                _voiceTooltipSelected = value;
                OnPropertyChanged("VoiceTooltipSelected");
            }
            get
            {
                return _voiceTooltipSelected;
            }
        }

        /// <summary>
        /// Backed by _weeks. Save checks Value.ExecutePlanInfo.Weeks, not this array.
        /// </summary>
        public bool[] Weeks
        {
            set
            {
                _weeks = value;
                OnPropertyChanged("Weeks");
            }
            get
            {
                return _weeks;
            }
        }

        public string Priority
        {
            set
            {
                _priority = value;
                OnPropertyChanged("Priority");
            }
            get
            {
                return _priority;
            }
        }

        /// <summary>
        /// Each getter returns a new DelegateCommand2 wrapping the matching Perform method. Save
        /// and cancel cast their parameter to AddNewVoiceTaskWindow2 to close it.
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

        public DelegateCommand2 ChooseVoiceFileCommand
        {
            get
            {
                return new DelegateCommand2(PerformChooseVoiceFileCommand);
            }
        }


        /// <summary>
        /// Seven flags, all false until set through Weeks.
        /// </summary>
        private bool[] _weeks = new bool[7];

        public AddNewVoiceTaskWindowVM2(BoardcastTaskModel model)
        {
            _voicePersons = new List<PronounceSettingModel>();
            // The total element count halved gives the row count because each row holds two
            // columns: index 0 is the id and index 1 the display name.
            var sLength = App.fyr.Length / 2;
            // On OS major versions below 6, the "WebTTSWS_" prefix is removed from the ids in
            // App.fyr itself. This changes the shared array for every later reader, and
            // GenerateToneFile's prefix test then no longer matches those ids.
            if (Environment.OSVersion.Version.Major < 6)
            {
                for (int i = 0; i < sLength; i++)
                {
                    App.fyr[i, 0] = App.fyr[i, 0].Replace("WebTTSWS_", "");
                }
            }

            for (int i = 0; i < sLength; i++)
            {
                var modelTemp = new PronounceSettingModel();
                modelTemp.Id = App.fyr[i, 0];
                modelTemp.PronouncePeroson = App.fyr[i, 1];
                _voicePersons.Add(modelTemp);
            }
            Weather = Weather.All;
            // Display names are projected in the same order as _voicePersons, which keeps indexes
            // aligned for changeSpeedPitch.
            VoicePerson = _voicePersons.Select(q => q.PronouncePeroson).ToList();
            VoiceBackground = new List<string> { "开始前", "开始后", "结束前", "结束后" };
            VoiceRepeatCount = new List<string> { "1遍", "2遍", "5遍", "10遍", "∞遍(根据时间跟间隔自动计算)" };
            VoiceTooltip = new List<string> { "无", "机场提示音", "经典提示音" };
            Prioritys = new List<string> { "一级", " 二级", "三级", "四级", "五级" };
            // A fresh model is created even when editing; the else branch replaces it with the
            // passed model at its end.
            Value = new BoardcastTaskModel();
            if (model == null)
            {
                // For a new task, the last voice person and the first entry of each other list are
                // selected.
                VoicePersonSelected = VoicePerson.LastOrDefault();
                VoiceBackgroundSelected = VoiceBackground.FirstOrDefault();
                VoiceRepeatCountSelected = VoiceRepeatCount.FirstOrDefault();
                VoiceTooltipSelected = VoiceTooltip.FirstOrDefault();
                Priority = Prioritys.FirstOrDefault();
                Value.ExecutePlanInfo.EndTime.TS = new TimeSpan(23, 59, 59);
                Value.Volume = 100;
                // StartTime and EndTime are set while interval is still 0, so neither recount
                // runs. Interval = 1 then recounts one minute / 1 = 1 and sets "1遍".
                StartTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                EndTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute + 1, DateTime.Now.Second);
                Interval = 1;
                // This sets the model's own interval, which is separate from the Interval property
                // that save later copies over it.
                Value.ExecutePlanInfo.Interval = 5;
            }
            else
            {
                // When editing, selections are restored from the task's VoiceInfo strings before
                // Value is swapped to the model.
                VoiceBackgroundSelected = model.VoiceInfo.VoiceBackground;
                VoicePersonSelected = model.VoiceInfo.VoicePerson;
                //选发音人带出的是默认语速、语调，再恢复任务保存的值
                int speed, tone;
                if (int.TryParse(model.VoiceInfo.VoiceSpeed, out speed) && int.TryParse(model.VoiceInfo.VoiceTone, out tone))
                {
                    VoiceSpeed = speed;
                    VoiceTone = tone;
                }
                // This restored count is overwritten when Interval is assigned below, because that
                // setter recounts from StartTime and EndTime.
                VoiceRepeatCountSelected = model.VoiceInfo.VoiceRepeatCount;
                VoiceTooltipSelected = model.VoiceInfo.VoiceTooltip;
                Priority = model.Priority;
                StartTime = model.ExecutePlanInfo.StartTime.TS;
                EndTime = model.ExecutePlanInfo.EndTime.TS;
                // Interval is set last of the three so its recount uses both restored times. A
                // stored interval below 1 becomes 1.
                Interval = model.ExecutePlanInfo.Interval;
                Value = model;
                // Maps the stored weather text back to the enum; any other text leaves the
                // Weather.All assigned earlier. GenerateValue uses the same three strings in the
                // other direction.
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

        /// <summary>
        /// Opens the text-template dialog modally and, only when it returns true, puts the chosen
        /// content into Value.Text.
        /// </summary>
        private void PerformVoiceTemplateCommand(object obj)
        {
            try
            {
                var win = new elteNia.windows.TextTemplateWindow();
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                var r = win.ShowDialog();
                if (r == true)
                {
                    this.Value.Text = win.TemplateContent;
                    // Reassigning the same reference runs the setter only to raise
                    // PropertyChanged, so bindings reread Value.Text.
                    this.Value = this.Value;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "错误");
            }
        }


        /// <summary>
        /// The last player started by GenerateToneFile, kept so the stop command can reach it; each
        /// try-play replaces it.
        /// </summary>
        private SoundPlayer mediaPlaer;

        private bool isPlay;
        /// <summary>
        /// Playback is gated on Settings.Default.Version. An expired membership offers BuyWindow
        /// and nothing else runs. Any version other than "高级版" offers RegisterWindow and returns.
        /// Only "高级版" goes on to the checks and synthesis.
        /// </summary>
        private void PerformTryPlayCommand(object obj)
        {
            if ("会员到期".Equals(Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "您的会员已到期", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ZenvaLio.windows.BuyWindow win = new ZenvaLio.windows.BuyWindow();
                    win.ShowDialog();
                }
            }
            else if (!"高级版".Equals(Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "语音播报必须开通会员才能使用", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    elteNia.windows.RegisterWindow win = new elteNia.windows.RegisterWindow();
                    win.ShowDialog();
                }
                return;
            }
            else
            {
                // When registered, the server's verification response must contain "success";
                // otherwise the user is told to log in again.
                if (Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
                // Length is measured after trimming, so surrounding whitespace does not count
                // toward the 200-character limit.
                if (Value.Text.Trim().Length > 200)
                {
                    MessageBox.Show("每次不能超过200字");
                    return;
                }
                // GenerateValue must run first because GenerateToneFile reads VoicePersonId from
                // Value.VoiceInfo.
                GenerateValue();
                GenerateToneFile();
                isPlay = true;
            }
        }

        /// <summary>
        /// Builds synthesis parameters from Value and the current speed and pitch. It then runs
        /// doDub and playback on a delegate started with BeginInvoke, so the dialog stays
        /// responsive and this method returns before any audio exists.
        /// </summary>
        private void GenerateToneFile()
        {
            string text = Value.Text;
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter();
            paramter.Voice_name = Value.VoiceInfo.VoicePersonId;
            paramter.Speed = VoiceSpeed;
            paramter.Volume = 100;
            paramter.Pitch = VoiceTone;

            int totalVolume = 100;

            // For ids with this prefix, bracketed pause markers are rewritten: "[1秒]" becomes
            // "(p1000)" and "[0.5秒]" becomes "(p500)".
            if (paramter.Voice_name.StartsWith("WebTTSWS_"))
            {
                text = text.Replace("[1秒]", "(p1000)").Replace("[0.5秒]", "(p500)");
            }
            paramter.Ptext = text;

            // No background file is chosen here, so doDub receives a null background file name.
            string bgFileName = null;
            new Action(() =>
            {
                // Background volumes 100 and 40 and a total volume of 100 are fixed here. With
                // totalVolume at 100, the volume boost inside doDub is skipped.
                string filePath = doDub(paramter, 100, 40, bgFileName, totalVolume);

                // Runs on the worker thread. TonePath receives doDub's path, or null if synthesis
                // failed.
                Value.TonePath = filePath;
                mediaPlaer = new SoundPlayer();
                mediaPlaer.SoundLocation = filePath;
                mediaPlaer.Play();
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Prefixes the tooltip name in brackets unless it is "无". For example, tooltip "经典提示音"
        /// with text "abc" gives "[经典提示音]abc".
        /// </summary>
        private string getEndText(string voiceText)
        {
            string beginTip = string.Empty;
            if (!"无".Equals(Value.VoiceInfo.VoiceTooltip))
            {
                beginTip += "[" + Value.VoiceInfo.VoiceTooltip + "]";
            }
            beginTip += voiceText;
            return beginTip;
        }

        private void PerformStopPlayCommand(object obj)
        {
            // There is nothing to stop until a try-play has created a player.
            if (mediaPlaer != null)
            {
                mediaPlaer.Stop();
            }
        }

        /// <summary>
        /// Checks run in this order, and the first failure shows a message and returns: expired
        /// membership, text over 200 characters, null Value, empty title, empty text, no day
        /// ticked, start not before end, version not "高级版", then failed login verification. Only
        /// when all pass is playback stopped and the window closed with DialogResult true.
        /// </summary>
        private void PerformSaveCommand(object obj)
        {

            if ("会员到期".Equals(Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "您的会员已到期", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ZenvaLio.windows.BuyWindow win = new ZenvaLio.windows.BuyWindow();
                    win.ShowDialog();
                }
                return;
            }

            if (Value.Text.Trim().Length > 200)
            {
                MessageBox.Show("每次不能超过200字");
                return;
            }
            // When editing, Value is the same object passed to the constructor, so these writes
            // reach it even if a later check fails.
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
            // Checks the model's week flags, not this view model's Weeks array.
            if (!Value.ExecutePlanInfo.Weeks.Any(item => item))
            {
                MessageBox.Show("请至少勾选一天", "错误");
                return;
            }
            // The edited times are copied into the model before the comparison, so the comparison
            // uses the values about to be saved.
            Value.ExecutePlanInfo.StartTime.TS = this.StartTime;
            Value.ExecutePlanInfo.EndTime.TS = this.EndTime;
            Value.ExecutePlanInfo.Interval = this.Interval;
            // Each time is converted to seconds since midnight from its Hour, Minute and Second.
            // For example, 08:00:00 is 28800 and 07:59:59 is 28799, so that pair is rejected;
            // equal times are rejected too.
            int beign = Value.ExecutePlanInfo.StartTime.Hour * 3600 + Value.ExecutePlanInfo.StartTime.Minute * 60 + Value.ExecutePlanInfo.StartTime.Second;
            int end = Value.ExecutePlanInfo.EndTime.Hour * 3600 + Value.ExecutePlanInfo.EndTime.Minute * 60 + Value.ExecutePlanInfo.EndTime.Second;
            if (beign >= end)
            {
                MessageBox.Show("开始时间必须小于结束时间");
                return;
            }
            if (!"高级版".Equals(Settings.Default.Version))
            {
                if (MessageBox.Show("是否开通？", "语音播报必须开通会员才能使用", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    elteNia.windows.RegisterWindow win = new elteNia.windows.RegisterWindow();
                    win.ShowDialog();
                }
                return;
            }
            if (Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
            {
                MessageBox.Show("您已经退出登录，请重新注册");
                return;
            }

            // If obj is not an AddNewVoiceTaskWindow2, the cast yields null, the catch swallows
            // the exception and the window stays open.
            try
            {
                // Stops any try-play audio before the dialog closes.
                PerformStopPlayCommand(null);

                (obj as ZenvaLio.pages.AddNewVoiceTaskWindow2).DialogResult = true;
                (obj as ZenvaLio.pages.AddNewVoiceTaskWindow2).Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the selections into Value: voice settings as strings, a fixed volume of 100, the
        /// priority, weather text from the enum, a cleared music play order, and Detail copied from
        /// Text. Exceptions are swallowed and fields after the failing line keep their old values.
        /// For example, a selected name missing from _voicePersons makes GetVoicePersonId throw, so
        /// repeat count, speed, tone and tooltip are not written.
        /// </summary>
        private void GenerateValue()
        {
            try
            {
                Value.IsTone = true;
                Value.VoiceInfo.VoiceBackground = VoiceBackgroundSelected;
                Value.VoiceInfo.VoicePerson = VoicePersonSelected;
                Value.VoiceInfo.VoicePersonId = GetVoicePersonId(VoicePersonSelected);
                Value.VoiceInfo.VoiceRepeatCount = VoiceRepeatCountSelected;
                Value.VoiceInfo.VoiceSpeed = VoiceSpeed.ToString();
                Value.VoiceInfo.VoiceTone = VoiceTone.ToString();
                Value.VoiceInfo.VoiceTooltip = VoiceTooltipSelected;

                Value.Volume = 100;
                Value.Priority = Priority;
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
                // The play order is cleared only when one is set; a null or blank order is left as
                // it is.
                if (!string.IsNullOrWhiteSpace(Value.Music.playOrder))
                {
                    Value.Music.playOrder = string.Empty;
                }
                Value.Detail = Value.Text;
            }
            catch { }
        }
        /// <summary>
        /// Synthesizes fyrParam's text and mixes it with the background file. If totalVolume is
        /// above 100 it boosts the volume, then copies the result to a uniquely named file in the
        /// temp folder, records the job in the "works" table and returns that path. Any exception
        /// shows a failure message and returns null.
        /// </summary>
        private string doDub(KDXFText2SoundParamter fyrParam, int bgVolume, int bgVolume2, string bgFileName, int totalVolume)
        {
            try
            {
                // A new parameter object takes the voice, speed, pitch, volume and text from
                // fyrParam, and fixes Rdn at 2, the sample rate at 16000 and the text encoding at
                // gb2312; parts are copied with setAllPart.
                var paramter = new KDXFText2SoundParamter();
                paramter.Pitch = fyrParam.Pitch;
                paramter.Rdn = 2;
                paramter.Speed = fyrParam.Speed;
                paramter.Sample_rate = 16000;
                paramter.Text_encoding = "gb2312";
                paramter.Voice_name = fyrParam.Voice_name;
                paramter.Volume = fyrParam.Volume;
                paramter.Ptext = fyrParam.Ptext;
                // A fixed file name, so every run uses the same wav path, which is handed to the
                // mixer as the speech input.
                var wavPath = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "tts_sample.wav");
                Text2Sound text2Sound = new Text2Sound();
                paramter.setAllPart(fyrParam.getAllPart());
                showMsg("开始配音...");
                text2Sound.DoText2Sound(paramter);
                showMsg("开始配音...");
                //配音完成文件
                MixProperties mixProperties = new MixProperties();
                mixProperties.FileName = wavPath;
                mixProperties.Volume = fyrParam.Volume;
                //背景文件
                MixProperties backgroundProperties = new MixProperties();
                backgroundProperties.FileName = bgFileName;
                backgroundProperties.Volume = bgVolume;
                backgroundProperties.Volume2 = bgVolume2;
                MixSoundAndBackground mixSoundAndBackground = new MixSoundAndBackground(mixProperties, backgroundProperties);
                // OS major version 6 and above uses doMix; older versions use doMix4XP.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    mixSoundAndBackground.doMix(paramter.getAllPart(), true, false);
                }
                else
                {
                    mixSoundAndBackground.doMix4XP(paramter.getAllPart(), true, false);
                }
                //临时输出文件
                var path = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "temp\\out" + Guid.NewGuid().ToString("N") + ".wav");
                // The mix result is read from a fixed "out.wav". The Guid in "N" format (32 hex
                // digits, no hyphens) gives each run its own copy, so later runs do not overwrite
                // earlier output.
                var srcFile = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "out.wav");
                // The boost factor is totalVolume × 4 / 100, so 150 gives 6.0. The boosted file
                // replaces out.wav only if it was actually created.
                if (totalVolume > 100)
                {
                    var destFile = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "out1.wav");
                    FFmpegUtil.increaseVolume(srcFile, destFile, (totalVolume * 4f) / 100f);
                    if (File.Exists(destFile))
                    {
                        File.Copy(destFile, srcFile, true);
                    }
                }

                // Copied without overwrite; the Guid name keeps the destination new.
                File.Copy(srcFile, path);//wav
                var partStr = JsonConvert.SerializeObject(paramter.getAllPart());
                // The preview keeps the first 20 characters plus "...". A 25-character text
                // becomes its first 20 characters and "...", while a text of 20 characters or
                // fewer stays whole.
                var subText = paramter.Ptext.Length > 20 ? paramter.Ptext.Substring(0, 20) + "..." : paramter.Ptext;
                // Sixteen values in column order. The parts list is stored as JSON, and the
                // timestamp as the long date plus the short time.
                SqLiteFactory.GetInstance().InsertValues("works", new string[]
                {
                    path,
                    paramter.Voice_name,
                    paramter.Speed.ToString(),
                    paramter.Volume.ToString(),
                    paramter.Pitch.ToString(),
                    paramter.Rdn.ToString(),
                    paramter.Ptext,
                    bgFileName,
                    "机器合成",
                    DateTime.Now.ToLongDateString()+" "+DateTime.Now.ToShortTimeString(),
                    "完成",
                    subText,
                    partStr,"",bgVolume.ToString(),bgVolume2.ToString()
                });



                showMsg("配音完成。");
                return path;
            }
            catch (Exception ex)
            {
                showMsg("配音失败：" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Dispatcher.CurrentDispatcher returns the calling thread's dispatcher, creating one if
        /// needed. When doDub calls this from the BeginInvoke worker, that is the worker's
        /// dispatcher; Msg is set through it at SystemIdle priority.
        /// </summary>
        private void showMsg(string v)
        {
            Dispatcher.CurrentDispatcher.Invoke((Action)(() =>
            {
                Msg = v;
            }), DispatcherPriority.SystemIdle, null);
        }
        /// <summary>
        /// 获取语音发音人对应id
        /// </summary>
        private string GetVoicePersonId(string speakPerson)
        {
            // Returns the id of the first entry whose display name matches. With no match,
            // FirstOrDefault returns null and reading Id throws.
            return _voicePersons.Where(i => i.PronouncePeroson.Equals(speakPerson)).FirstOrDefault().Id;
        }

        /// <summary>
        /// Stops playback and closes with DialogResult false. A parameter that is not an
        /// AddNewVoiceTaskWindow2 makes the cast null, and the resulting exception is swallowed.
        /// </summary>
        private void PerformCancelCommand(object obj)
        {
            try
            {
                PerformStopPlayCommand(obj);

                (obj as ZenvaLio.pages.AddNewVoiceTaskWindow2).DialogResult = false;
                (obj as ZenvaLio.pages.AddNewVoiceTaskWindow2).Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens a single-selection dialog filtered to .mp3 and .wav files; any exception from it
        /// is shown in a message box.
        /// </summary>
        private void PerformChooseVoiceFileCommand(object obj)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openPicDlg = new Microsoft.Win32.OpenFileDialog();
                openPicDlg.Multiselect = false;
                openPicDlg.Title = "file";
                openPicDlg.Filter = "文件(*.mp3,*.wav)|*.mp3;*.wav;";

                if (openPicDlg.ShowDialog().Value)
                {
                    string[] selectList = openPicDlg.FileNames;
                    if (selectList == null || selectList.Length == 0) return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }


        /// <summary>
        /// Switches Value.Text between plain text and alternating "[女]："/"[男]：" lines. Without
        /// markers, "你好，再见。" becomes "[女]：你好\n[男]：再见\n". With markers, each marker becomes "。", so
        /// "[女]：你好\n[男]：再见\n" turns into "。你好\n。再见\n"; then "\n。" collapses to "。" and the leading
        /// "。" is dropped, giving "你好。再见\n". Exceptions are swallowed.
        /// </summary>
        private void PerformTwoPlayCommand(object obj)
        {
            try
            {
                var vString = string.Empty;
                var v_text = Value.Text;
                var regexBeging = new Regex("\\[女\\]：|\\[男\\]："
                        , RegexOptions.IgnoreCase);
                if (regexBeging.IsMatch(v_text))
                {
                    vString = regexBeging.Replace(v_text, "。");
                    vString = vString.Replace("\n。", "。");
                    if (vString.StartsWith("。"))
                    {
                        vString = vString.Substring(1);
                    }
                }
                else
                {
                    // Splits on ASCII and full-width punctuation and on spaces. Newlines are not
                    // separators, so tokens that are exactly "\r\n" or "\n" are skipped below,
                    // while other tokens may keep embedded newlines.
                    char[] separator = new char[] { ',', '?', ';', '!', '，', '。', '？', '！', '；', ' ' };
                    var strs = v_text.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                    int lineIndex = 0;
                    for (int i = 0; i < strs.Length; i++)
                    {
                        var t = strs[i];
                        if (!"\r\n".Equals(t) && !"\n".Equals(t))
                        {
                            var tBegin = "[男]：";
                            // Even positions get "[女]：" and odd positions "[男]：", counting only
                            // the tokens kept.
                            if (lineIndex % 2 == 0)
                            {
                                tBegin = "[女]：";
                            }
                            vString += tBegin + t + "\n";
                            lineIndex++;

                        }
                    }
                }
                Value.Text = vString;
                // Value's reference is unchanged, so the notification is raised directly instead
                // of through the setter.
                OnPropertyChanged("Value");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Looks up a voice by display name. Entries with index below 16 return their IsUseable
        /// flag; others return it only when Version is "高级会员". Every other case returns false,
        /// including no match, where the null model throws and the exception is caught.
        /// </summary>
        private bool GetVoicePersonUseable(string speakPerson)
        {
            try
            {
                var model = _voicePersons.Where(i => i.PronouncePeroson.Equals(speakPerson)).FirstOrDefault();
                if (model.index < 16)
                {
                    return model.IsUseable;
                }
                else
                {
                    if ("高级会员".Equals(Settings.Default.Version))
                    {
                        return model.IsUseable;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
