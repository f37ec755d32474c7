/*
 * Lets the user set up hourly and half-hourly spoken time announcements, from saved settings to
 * scheduled jobs. InitFyr fills the voice combo box from the two-column elteNia.App.fyr table, and
 * InitData then loads chime.json into the check boxes, text boxes and that combo box. On apply,
 * the texts are checked, chime.json is written, up to 48 clips are generated in the background,
 * and Quartz cron jobs are registered. The chime field is the shared state: the check handlers set
 * its flags, apply fills its texts, time list and person, and AddToTimer hands it to the jobs.
 */
using ZenvaLio.model;
using ZenvaLio.Quartz;
using ZenvaLio.util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using elteNia.business;
using elteNia.model;
using Aliyun.OSS.Samples;
using Quartz;

namespace ZenvaLio.pages {
    /// <summary>
    /// ChimePage.xaml 的交互逻辑
    /// </summary>
    public partial class ChimePage : Page {
        /// <summary>
        /// Replaced by the deserialized settings in InitData, or by a new Chime when
        /// deserialization yields null. From then on every handler on this page edits this same
        /// object.
        /// </summary>
        private Chime chime = new Chime();
        /// <summary>
        /// Kept between clicks so that PlaySample can stop the sample that is still playing before
        /// it creates a new player.
        /// </summary>
        private MediaPlayer mediaPlaer;

        /// <summary>
        /// Job keys from the last AddToTimer call, used to remove those jobs before new ones are
        /// added. Both stay null until a job of that kind is registered.
        /// </summary>
        private string lastHourJobId;
        private string lastHalfJobId;

        public ChimePage() {
            InitializeComponent();
            // Must run before InitData, which looks up the saved voice in the ItemsSource list
            // that InitFyr assigns.
            this.InitFyr();
            string fyrId = this.InitData();

            // Registers the jobs at startup with the voice id found by InitData. That id is null
            // when no voice name matches the saved person.
            this.AddToTimer(fyrId);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        private string InitData() {
            try
            {
                string fyrId = null;
                string jsonStr = JsonFileHelper.Read(System.IO.Path.Combine(Config.commonApplicationData, "chime.json"));
                // Deserializes straight into the field, so the loaded object becomes the page's
                // working settings.
                chime = JsonConvert.DeserializeObject<Chime>(jsonStr);
                if (chime != null)
                {
                    this.HourCB.IsChecked = chime.isHour;
                    this.HalfCB.IsChecked = chime.isHalf;
                    // Assigned after the check boxes are set, so the saved text overwrites any
                    // default template a check handler may have written.
                    this.HourTB.Text = chime.hourStr;
                    this.HalfHourTB.Text = chime.halfStr;
                    // The table holds an id in column 0 and a display name in column 1, so half of
                    // Length is the row count. For example, 20 elements give 10 voices.
                    int fyrCount = elteNia.App.fyr.Length / 2;
                    for (int i = 0; i < fyrCount; i++)
                    {
                        // The saved person is a display name, so the row is matched on column 1,
                        // and its column-0 id is then looked up in the combo items' DataContext.
                        if (elteNia.App.fyr[i, 1].Equals(chime.person))
                        {
                            fyrId = elteNia.App.fyr[i, 0];
                            // FindIndex gives -1 when the voice is not in the list, for example a
                            // name InitFyr filtered out, and that leaves nothing selected.
                            this.FYRComboBox.SelectedIndex = (this.FYRComboBox.ItemsSource as List<ComboBoxItem>).FindIndex(c => fyrId.Equals(c.DataContext));
                            break;
                        }
                    }
                    // Runs after the check boxes are set, so the saved time selection is applied
                    // last, over any boxes a check handler ticked.
                    this.showTimeDetail(chime);
                }
                else
                {
                    chime = new Chime();
                }

                // Null when no row's name equals the saved person.
                return fyrId;
            }
            catch
            {
                
            }

            // Any exception while reading or applying the file ends here with no voice id, and
            // chime keeps the value it held before the failing step.
            return null;
        }
        /// <summary>
        /// 显示时间选项
        /// </summary>
        /// <param name="chime"></param>
        private void showTimeDetail(Chime chime) {
            // Time boxes are restored only when at least one kind of announcement is enabled.
            if (chime.isHalf || chime.isHour)
            {
                this.hourPanel.Visibility = Visibility;
                for (int i = 0; i < hourPanel.Children.Count; i++)
                {
                    UIElement u = hourPanel.Children[i];
                    if (u is CheckBox)
                    {
                        CheckBox c = (CheckBox)u;
                        string cText = c.Content.ToString();
                        // An empty saved time leaves every box as it is.
                        if (!string.IsNullOrWhiteSpace(chime.time))
                        {
                            // chime.time holds labels joined by ';', and a box is ticked when its
                            // label occurs anywhere in that string. For example, "08:00;09:30;"
                            // ticks 08:00 and 09:30 and unticks every other box.
                            if (chime.time.Contains(cText))
                            {
                                c.IsChecked = true;
                            }
                            else
                            {
                                c.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 初始化发音人下拉列表
        /// </summary>
        private void InitFyr() {
            try
            {
                List<ComboBoxItem> list = new List<ComboBoxItem>();
                int fyrCount = elteNia.App.fyr.Length / 2;
                for (int i = 0; i < fyrCount; i++)
                {
                    // Voices whose name contains 英语 are left out of the list.
                    if (!elteNia.App.fyr[i, 1].Contains("英语"))
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = elteNia.App.fyr[i, 1];
                        // The voice id travels in DataContext and is read back by the sample and
                        // apply buttons.
                        item.DataContext = elteNia.App.fyr[i, 0];
                        list.Add(item);
                    }
                }
                this.FYRComboBox.ItemsSource = list;
                // Selects the first voice by default; InitData may replace this selection
                // afterwards.
                if (list != null && list.Count>0) {
                    this.FYRComboBox.SelectedIndex = 0;
                }
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// 整点报时选项框添加选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            try
            {
                this.hourPanel.Visibility = Visibility.Visible;
                if (string.IsNullOrWhiteSpace(this.HourTB.Text)){
                    // The default text is filled only when the box is blank, so loaded or typed
                    // text is kept. It carries the 【**店铺】 and 【时间】 placeholders that
                    // GenerageAudioFiles replaces.
                    this.HourTB.Text = "【**店铺】提醒您，现在时刻【时间】";
                }
                chime.isHour = true;
                for (int i = 0; i < hourPanel.Children.Count; i++)
                {
                    UIElement u = hourPanel.Children[i];
                    if (u is CheckBox)
                    {
                        CheckBox c = (CheckBox)u;
                        string cText = c.Content.ToString();
                        // Ticks and shows every time box whose label ends in ":00", so enabling
                        // the hour chime selects all hour slots.
                        if (cText.EndsWith(":00"))
                        {
                            c.IsChecked = true;
                            c.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// 整点报时选项框取消选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the text means that checking the box again brings back the default
                // template.
                this.HourTB.Text = "";
                chime.isHour = false;
                for (int i = 0; i < hourPanel.Children.Count; i++)
                {
                    UIElement u = hourPanel.Children[i];
                    if (u is CheckBox)
                    {
                        CheckBox c = (CheckBox)u;
                        string cText = c.Content.ToString();
                        // Unticks and collapses the ":00" boxes, so the time list built on apply
                        // leaves them out.
                        if (cText.EndsWith(":00"))
                        {
                            c.IsChecked = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 半点报时选项框添加选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.hourPanel.Visibility = Visibility.Visible;
                if (string.IsNullOrWhiteSpace(this.HalfHourTB.Text))
                {
                    // The default half-hour text is filled only when the box is blank and carries
                    // only the 【时间】 placeholder.
                    this.HalfHourTB.Text = "现在时刻【时间】";
                }
                chime.isHalf = true;
                for (int i = 0; i < hourPanel.Children.Count; i++)
                {
                    UIElement u = hourPanel.Children[i];
                    if (u is CheckBox)
                    {
                        CheckBox c = (CheckBox)u;
                        string cText = c.Content.ToString();
                        // Ticks and shows every time box labelled ":30".
                        if (cText.EndsWith(":30"))
                        {
                            c.IsChecked = true;
                            c.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 半点报时选项框取消选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HalfHourTB.Text = "";
                chime.isHalf = false;
                for (int i = 0; i < hourPanel.Children.Count; i++)
                {
                    UIElement u = hourPanel.Children[i];
                    if (u is CheckBox)
                    {
                        CheckBox c = (CheckBox)u;
                        string cText = c.Content.ToString();
                        // Unticks and collapses the ":30" boxes, so the time list built on apply
                        // leaves them out.
                        if (cText.EndsWith(":30"))
                        {
                            c.IsChecked = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 试听发音人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e) {
            try
            {
                // Throws when nothing is selected. The message of this or any later failure, such
                // as a failed download, is shown in msgTB.
                var fyrId = (this.FYRComboBox.SelectedItem as ComboBoxItem).DataContext.ToString();
                // The returned player is stored so the next click can stop it.
                this.mediaPlaer = PlaySample(this.mediaPlaer, fyrId);
            }
            catch (Exception ex)
            {
                this.msgTB.Text = ex.Message;
            }
        }
        /// <summary>
        /// 播放发音人的试听示例（钟声页和试听窗口共用），返回新的播放器
        /// </summary>
        internal static MediaPlayer PlaySample(MediaPlayer mediaPlaer, string fyrId)
        {
            // Stops the previous sample before it is dropped for a new player.
            if (mediaPlaer != null)
            {
                mediaPlaer.Stop();
            }
            mediaPlaer = new MediaPlayer();

            // Samples are cached under chime in the common data folder as <id>chime.mp3. A missing
            // file is downloaded once, synchronously, before playback starts.
            string filePath = System.IO.Path.Combine(Config.commonApplicationData, "chime//"+ fyrId + "chime.mp3");
            if (!File.Exists(filePath))
            {
                string downUrl = "https://media.example/%E8%AF%95%E5%90%AC/" + fyrId + "chime.mp3";
                // Download errors are not caught here; they propagate to the caller.
                downLoadMediaFile(downUrl, filePath);
            }
            // Always plays the local file path, never the URL.
            mediaPlaer.Open(new Uri(filePath, UriKind.RelativeOrAbsolute));
            mediaPlaer.Play();
            return mediaPlaer;
        }
        /// <summary>
        /// 从网上下载文件
        /// </summary>
        /// <param name="downUrl"></param>
        /// <param name="filePath"></param>
        private static void downLoadMediaFile(string downUrl, string filePath)
        {
            //创建一个远程连接
            WebClient client = new WebClient();
            //远程请求文件, 保存到目标路径
            client.DownloadFile(new Uri(downUrl), filePath);
        }
        /// <summary>
        /// 切换发音人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e) {
            try
            {
                var fyrItem = (this.FYRComboBox.SelectedItem as ComboBoxItem);
                var fyr = fyrItem.Content.ToString();
                string fyrId = fyrItem.DataContext.ToString();
                // Offline voices have ids starting with local_, and they need both the offline
                // flag and a local voice file.
                if (fyrId.StartsWith("local_") && !elteNia.App.isCanOffLine)
                {
                    MessageBox.Show("离线发音人需插入加密狗才能使用");
                    return;
                }
                if (fyrId.StartsWith("local_") && !elteNia.App.isHasLocalVoiceFile())
                {
                    MessageBox.Show("请先联系软件厂商获取离线语音包");
                    return;
                }
                // Set before the remaining checks, so a later rejection still leaves the new name
                // in memory, though not in the file.
                chime.person = fyr;
                // After the two checks above, a local_ voice already meets both conditions, so
                // this branch runs exactly for voices whose id does not start with local_.
                if (!elteNia.App.isCanOffLine || !fyrId.StartsWith("local_") || !elteNia.App.isHasLocalVoiceFile())
                {
                    if (!elteNia.Properties.Settings.Default.isRegistered)
                    {
                        MessageBox.Show("未注册用户不能使用整点报时");
                        return ;
                    }
                    // Verification returns text, and any reply without "success" is treated as
                    // logged out.
                    if (elteNia.Properties.Settings.Default.isRegistered && elteNia.util.OperateHttpWeb.Verification().IndexOf("success") == -1)
                    {
                        MessageBox.Show("您已经退出登录，请重新注册");
                        return ;
                    }
                }

                var paramPath = System.IO.Path.Combine(Config.commonApplicationData, "chime.json");

                chime.hourStr = this.HourTB.Text.Trim();
                chime.halfStr = this.HalfHourTB.Text.Trim();
                // Each enabled kind must contain 【时间】, because every clip is built by replacing
                // that placeholder with a time.
                if (chime.isHour && !chime.hourStr.Contains("【时间】"))
                {
                    this.msgTB.Text = "整点报时信息包含【时间】内容";
                    return;
                }
                if (chime.isHalf && !chime.halfStr.Contains("【时间】"))
                {
                    this.msgTB.Text = "半点报时信息包含【时间】内容";
                    return;
                }
                // The length limits, 60 characters for the hour text and 40 for the half-hour
                // text, apply even when that kind is disabled.
                if (chime.hourStr.Length > 60)
                {
                    this.msgTB.Text = "整点报时信息不得超过60字";
                    return;
                }
                if (chime.halfStr.Length > 40)
                {
                    this.msgTB.Text = "半点报时信息不得超过40字";
                    return;
                }
                //整点时间获取
                var time = "";
                // Collects every checked time box. For example, boxes labelled 08:00 and 08:30 give
                // "08:00;08:30;", with a trailing separator.
                for (int i =0;i< hourPanel.Children.Count; i++)
                {
                    UIElement u = hourPanel.Children[i];
                    if (u is CheckBox)
                    {
                        CheckBox c = (CheckBox)u;
                        if (c.IsChecked==true)
                        {
                            time = time + c.Content.ToString() + ";";
                        }
                    }
                }
                chime.time = time;

                // Settings are written before generation and scheduling, so a failure after this
                // point still leaves chime.json updated.
                var paramContent = JsonConvert.SerializeObject(chime);
                JsonFileHelper.Write(paramPath, paramContent);

                // Throws only when no shop name is set. Otherwise it returns before any clip
                // exists, because synthesis runs in the background.
                GenerageAudioFiles(chime.isHour, chime.isHalf, fyrId);
                // Registers the jobs with this same chime object and the selected voice id.
                AddToTimer(fyrId);
                // Reports success while clips may still be generating.
                this.msgTB.Text = "应用成功";
            }
            catch (Exception ex)
            {
                this.msgTB.Text = ex.Message;
            }
        }

        private void AddToTimer(string fyrId) {
            try
            {
                // The old hour job is removed by its key first, so switching voice does not leave
                // the previous job running.
                if (!string.IsNullOrWhiteSpace(this.lastHourJobId))
                {
                    QuartzHelper.Instance.RemoveJob(this.lastHourJobId, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
                }
                if (chime.isHour)
                {
                    // Quartz cron with seconds first: second 0, minute 0 of every hour.
                    string cron = "0 0 * * * ?";
                    // fyrId serves as the job key, which is why it is stored for the next removal.
                    QuartzHelper.Instance.StartJobExecuteByCron<ZenvaLio.Quartz.PlayChimeJob>(chime, cron, fyrId, null, null, null, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
                    this.lastHourJobId = fyrId;
                }

                if (!string.IsNullOrWhiteSpace(this.lastHalfJobId))
                {
                    QuartzHelper.Instance.RemoveJob(this.lastHalfJobId, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
                }
                if (chime.isHalf)
                {
                    // Adding _f keeps the half-hour key distinct from the hour key; the half-hour
                    // clip names use the same _f form.
                    string key = fyrId+"_f";
                    // Fires at second 0, minute 30 of every hour.
                    string cron = "0 30 * * * ?";
                    QuartzHelper.Instance.StartJobExecuteByCron<ZenvaLio.Quartz.PlayChimeJob>(chime, cron, key, null, null, null, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
                    this.lastHalfJobId = key;
                }
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// 生成时间文字转语音
        /// </summary>
        /// <param name="isHour"></param>
        /// <param name="isHalf"></param>
        /// <param name="fyrId"></param>
        private void GenerageAudioFiles(bool isHour, bool isHalf, string fyrId) {
            string hour = chime.hourStr;
            // The shop name is read from shop.txt. When it is blank nothing is generated, and the
            // exception message reaches msgTB through the caller's catch.
            var shopName = elteNia.util.TxtUtil.TxtRead(System.IO.Path.Combine(Config.commonApplicationData, "shop.txt"));
            if (string.IsNullOrWhiteSpace(shopName))
            {
                throw new Exception("无店铺信息，请先点击“设置”，设置店铺名称。");
            }
            // Only the hour text gets the shop name; the half-hour text is used as typed.
            hour = hour.Replace("【**店铺】", shopName);
            string half = chime.halfStr;
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter();
            paramter.Pitch = 50;
            paramter.Rdn = 2;
            paramter.Speed = 50;
            paramter.Sample_rate = 16000;
            paramter.Text_encoding = "gb2312";
            paramter.Ptext = "";
            // The voice id is passed as the synthesis voice name, and it also prefixes every clip
            // key.
            paramter.Voice_name = fyrId;
            paramter.Volume = 100;
            List<Part> parts = new List<Part>();
            //整点时间
            if (isHour == true)
            {
                // Builds one clip for each hour from 0 to 23. For example, hour 8 replaces 【时间】
                // with 8点整 and gets the key <voice>_8.
                for (int i=0;i<24;i++) {
                    Part p = new Part();
                    p.Text = hour.Replace("【时间】", string.Format("{0}点整", i));
                    p.Md5Text = string.Format("{0}_{1}", paramter.Voice_name, i);
                    parts.Add(p);
                }
            }
            //半点时间
            if (isHalf == true)
            {
                for (int i = 0; i < 24; i++)
                {
                    Part p = new Part();
                    p.Text = half.Replace("【时间】", string.Format("{0}点30分", i));
                    // Half-hour keys are <voice>_f_<hour>; for example, hour 8 becomes <voice>_f_8
                    // with the text 8点30分.
                    p.Md5Text = string.Format("{0}_f_{1}", paramter.Voice_name, i);
                    parts.Add(p);
                }
            }
            paramter.setAllPart(parts);
            //报时音频
            Action action = () =>
            {
                // Runs on a thread-pool thread, and nothing here observes its exceptions.
                Text2Sound text2KdxfMp3 = new Text2Sound();
                text2KdxfMp3.DoText2Sound(paramter);
                //复制到chime目录
                foreach (var p in paramter.getAllPart())
                {
                    FileInfo f = new FileInfo(p.FileName);
                    // Each synthesized file is copied into chime under its key plus the file's own
                    // extension, replacing an older clip. For example, key v_8 with an .mp3 file
                    // becomes chime\v_8.mp3.
                    string unqFileName = System.IO.Path.Combine(Config.commonApplicationData, "chime\\" + p.Md5Text + f.Extension);
                    File.Copy(p.FileName, unqFileName, true);
                }
            };
            // BeginInvoke with no callback starts the work and returns at once.
            action.BeginInvoke(null, null);
        }
        /// <summary>
        /// 取消整点报时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e) {
            try
            {
                // Only the flags are cleared; the texts, time list and person are saved unchanged.
                chime.isHalf = false;
                chime.isHour = false;
                this.HourCB.IsChecked = false;
                this.HalfCB.IsChecked = false;
                var paramPath = System.IO.Path.Combine(Config.commonApplicationData, "chime.json");
                var paramContent = JsonConvert.SerializeObject(chime);
                JsonFileHelper.Write(paramPath, paramContent);

                // With both flags false, AddToTimer only removes the previous jobs and adds none,
                // so the null id is never used as a key.
                AddToTimer(null);
                this.msgTB.Text = "已取消";
            }
            catch
            {
                
            }
        }
    }
}
