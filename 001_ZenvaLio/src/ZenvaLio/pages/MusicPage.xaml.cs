/*
 * Page for scheduled music playback: settings are loaded from music.json into a TimePlayMusic,
 * shown in the controls, and turned into two daily Quartz cron jobs named PlayMusic and StopMusic
 * that both run PlayOrStopMusicJob. The constructor loads the settings and schedules once when the
 * page opens. The apply button copies control values back into the same object, reschedules, and
 * only then writes the file, so a time that fails to parse leaves the saved file unchanged.
 */
using ZenvaLio.model;
using ZenvaLio.Quartz;
using ZenvaLio.util;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using Aliyun.OSS.Samples;

namespace ZenvaLio.pages {
    /// <summary>
    /// MusicPage.xaml 的交互逻辑（定时背景音乐）
    /// </summary>
    public partial class MusicPage : Page {
        /// <summary>
        /// PlayOrStopMusicJob 认的播放器名称，与 PlayToos 顺序一致
        /// </summary>
        private static readonly string[] playTools = { "QQ音乐", "酷狗音乐", "酷我音乐", "网易云音乐", "自带" };
        /// <summary>
        /// Starts as an empty, switched-off setting so the controls can still be filled when the
        /// file is missing or unreadable.
        /// </summary>
        private TimePlayMusic music = new TimePlayMusic();

        public MusicPage() {
            InitializeComponent();
            // Combo items come from the PlayToos enum, so item positions must line up with the
            // playTools array.
            this.playToolCB.ItemsSource = Enum.GetValues(typeof(PlayToos));
            this.InitData();
            // Scheduling errors at startup, such as an unparsable saved time, are swallowed so the
            // page still opens.
            try
            {
                this.AddToTimer();
            }
            catch
            {

            }
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData() {
            try
            {
                string jsonStr = JsonFileHelper.Read(System.IO.Path.Combine(Config.commonApplicationData, "music.json"));
                // A null result from deserializing empty text falls back to default settings.
                music = JsonConvert.DeserializeObject<TimePlayMusic>(jsonStr) ?? new TimePlayMusic();
            }
            catch
            {

            }
            int index = Array.IndexOf(playTools, music.playTool);
            // An unknown or missing player name selects the PlayToos.本地 entry instead of leaving
            // the selection at -1.
            this.playToolCB.SelectedIndex = index < 0 ? (int)PlayToos.本地 : index;
            this.isOpenCB.IsChecked = music.isOpen;
            this.playToolPathTB.Text = music.playToolPath;
            this.musicDirTB.Text = music.musicFullDir;
            this.orderCB.IsChecked = "顺序".Equals(music.playOrder);
            this.startTB.Text = music.startTime;
            this.stopTB.Text = music.stopTime;
        }
        /// <summary>
        /// 应用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e) {
            try
            {
                music.isOpen = this.isOpenCB.IsChecked == true;
                // The index-to-name lookup depends on the combo and playTools sharing one order; a
                // selection of -1 throws, and the catch shows the message.
                music.playTool = playTools[this.playToolCB.SelectedIndex];
                music.playToolPath = this.playToolPathTB.Text.Trim();
                music.musicFullDir = this.musicDirTB.Text.Trim();
                music.playOrder = this.orderCB.IsChecked == true ? "顺序" : "随机";
                music.startTime = this.startTB.Text.Trim();
                music.stopTime = this.stopTB.Text.Trim();
                AddToTimer();
                JsonFileHelper.Write(System.IO.Path.Combine(Config.commonApplicationData, "music.json"), JsonConvert.SerializeObject(music));
                this.msgTB.Text = "应用成功";
            }
            catch (Exception ex)
            {
                this.msgTB.Text = ex.Message;
            }
        }
        /// <summary>
        /// 定时开始、结束播放，任务名以 Play、Stop 开头
        /// </summary>
        private void AddToTimer() {
            // Both jobs are removed before any are added, so switching the option off clears the
            // schedule and applying again does not leave duplicate jobs.
            QuartzHelper.Instance.InitJobs();
            QuartzHelper.Instance.RemoveJob("PlayMusic", "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
            QuartzHelper.Instance.RemoveJob("StopMusic", "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
            // Both jobs get the same music object and differ only in name and cron, so anything
            // telling play from stop has to use the job name.
            if (music.isOpen)
            {
                string playCron = ToCron(music.startTime);
                string stopCron = ToCron(music.stopTime);
                QuartzHelper.Instance.StartJobExecuteByCron<PlayOrStopMusicJob>(music, playCron, "PlayMusic", null, null, null, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
                QuartzHelper.Instance.StartJobExecuteByCron<PlayOrStopMusicJob>(music, stopCron, "StopMusic", null, null, null, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
            }
        }
        /// <summary>
        /// "08:30" 转为每天执行的 cron：ss mm hh * * ?
        /// </summary>
        private static string ToCron(string time) {
            // TimeSpan.Parse reads "08:30" as 8 hours 30 minutes; empty text or an hour like
            // "25:00" throws.
            TimeSpan t = TimeSpan.Parse(time);
            // Quartz fields are seconds, minutes, hours, day of month, month and day of week;
            // "08:30" gives "0 30 8 * * ?", which fires every day at 08:30.
            return String.Format("0 {0} {1} * * ?", t.Minutes, t.Hours);
        }
    }
}
