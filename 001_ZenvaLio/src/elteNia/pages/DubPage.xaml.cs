/*
 * Turns typed text into a voiced recording, mixes it with optional background music on a worker
 * thread, and then plays, loops, exports or schedules the result. On first load the page restores
 * its text, voice and background settings from text.json and bg.json, and it writes them back when
 * the main window closes. Synthesis always writes out.wav under Config.commonApplicationData.
 * Every playback mode reads that file: NAudio WaveOut per sound card, MediaPlayer, or SoundPlayer,
 * chosen by the playClass setting. A GUID-named copy of each result is recorded in the works
 * table. The isTransformed flag says whether out.wav matches the current inputs: every control
 * change clears it, and a play or schedule click that finds it false runs synthesis first and
 * resumes through _afterTransformed. A WebSocket server and a native input library pass remote
 * commands into showMsg, which turns "PlayText:" and "StopPlay" messages into playback.
 */
using Aliyun.OSS.Samples;
using ZenvaLio.business;
using ZenvaLio.model;
using ZenvaLio.util;
using ZenvaLio.windows;
using MyTask.Model;
using Newtonsoft.Json;
using sing_broadcast;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WebSocketSharp.Server;
using elteNia.business;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;
using elteNia.windows;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using ZenvaLio.websocket;

namespace elteNia.pages
{
    /// <summary>
    /// DubPage.xaml 的交互逻辑
    /// </summary>
    public partial class DubPage : System.Windows.Controls.Page
    {
        private List<ComboBoxItem> fyrlist;
        private List<ComboBoxItem> bgTypelist;
        private List<ComboBoxItem> bglist;
        /// <summary>
        /// Player used when playClass is neither 0 nor 2; playBtn_Click creates a new one on each
        /// start.
        /// </summary>
        private SoundPlayer mediaPlaer;
        /// <summary>
        /// Player used when playClass is 0; it is created lazily on play and set to null after each
        /// stop, so a null value means nothing is playing in this mode.
        /// </summary>
        private MediaPlayer player;
        /// <summary>
        /// One output per checked, visible sound-card checkbox when playClass is 2; StopPlay sets
        /// this back to null.
        /// </summary>
        private List<NAudio.Wave.WaveOut> waveOuts;
        /// <summary>
        /// Pairs each output with the reader that feeds it, so StopPlay can dispose both and the
        /// loop handler can swap in a fresh reader for the same output.
        /// </summary>
        private Dictionary<NAudio.Wave.WaveOut, NAudio.Wave.MediaFoundationReader> waveReaders = new Dictionary<NAudio.Wave.WaveOut, NAudio.Wave.MediaFoundationReader>();
        private string zdyInputFile;
        /// <summary>
        /// True means synthesize without background music; it is forced on whenever bgMusic_ is
        /// null at synthesis time and set by bgBtn_Click and PlayText.
        /// </summary>
        private bool isWbjy;
        /// <summary>
        /// Mirrors the AllBg checkbox; it is passed to the mixer and persisted in bg.json.
        /// </summary>
        private bool isNTimes;
        /// <summary>
        /// Loop flag read by SoundPlayer.PlayLooping and by the two playback-ended handlers, which
        /// restart out.wav when it is set.
        /// </summary>
        private bool isRepeatPlay;
        /// <summary>
        /// DataContext of the checked voice radio button; a "local_" prefix marks an offline voice
        /// and a "WebTTSWS_" prefix turns on pause-marker rewriting during synthesis.
        /// </summary>
        private string fyr_;
        private string bgMusic_;
        /// <summary>
        /// Path of the GUID copy made by the latest successful synthesis; play2Btn_Click hands it
        /// to AddTimerWindow.
        /// </summary>
        private string workId_;
        /// <summary>
        /// Pending action after an automatic synthesis: 0 means none, 1 resumes playBtn_Click and 2
        /// resumes play2Btn_Click once the worker finishes successfully.
        /// </summary>
        private int _afterTransformed;
        private Semaphore _s = new Semaphore(0, 1);
        /// <summary>
        /// Gate for remote "PlayText:" commands: the first accepted command closes it, and only a
        /// "StopPlay" command reopens it, so overlapping remote requests are dropped.
        /// </summary>
        private bool isCanPlayFromWebsocket = true;

        public DubPage()
        {
            InitializeComponent();

            // The schedule button (play2Btn) stays visible only in the two startup modes compared
            // here.
            string AppStartup = Properties.Settings.Default.AppStartup;
            if (!"商超模式".Equals(AppStartup) && !"控制模式".Equals(AppStartup))
            {
                play2Btn.Visibility = Visibility.Collapsed;
            }
            
            // Init builds the voice radio buttons; fillData and the dongle handler later look up
            // those buttons in FyrGrid, so Init has to run first.
            Init();
            StartRemoteInput();
            // On main window close, OnMainWindowClosed saves settings and stops remote input. On
            // dongle insertion or removal, the last two voice buttons are enabled or disabled.
            Messenger.Default.Register<int>(1, this.OnMainWindowClosed, "MainWindowClosed");
            Messenger.Default.Register<int>(1, this.OnUSBDogInsertOrOuted, "USBDogInsertOrOut");//监控加密狗 
        }

        /// <summary>
        /// Stops the WebSocket server and then the native input service; each step has its own try,
        /// so a failure in the first still lets the second run.
        /// </summary>
        private void stopRemoteInput()
        {
            try
            {
                if (webSocketServer != null)
                {
                    webSocketServer.Stop();
                    // Cleared so that StartRemoteInput can create a new server after
                    // PhoneBtn_Click restarts remote input.
                    webSocketServer = null;
                }
            }
            catch { }
            try
            {
                stop();
            }
            catch { }
        }

        private void StartRemoteInput()
        {
            // Remote input starts only when enabled in settings, the copy is registered, and the
            // register code differs from the fixed value checked below.
            if (!Properties.Settings.Default.websocketStart)
                return;
            if (!Properties.Settings.Default.isRegistered)
                return;
            if ("123".Equals(Properties.Settings.Default.RegisterCode))
                return;
            try
            {
                //设置本地IP及端口，设置为真实的IP及端口
                string ipLocal = ZenvaLio.util.IPAddress.GetLocalIPAddress();
                // Listens on port 80 of the address returned by GetLocalIPAddress; if binding
                // fails, the error is only written to the console and the native input below is
                // still attempted.
                int portLocal = 80;
                string websocketUrl = "/Server";
                //实例化并设置相应属性
                this.webSocketServer = new WebSocketServer(System.Net.IPAddress.Parse(ipLocal), portLocal);
                //添加服务
                webSocketServer.AddWebSocketService<MyWebSocketServer>(websocketUrl, (p) =>
                {
                    // Each session object gets a reference to this page so that its messages can
                    // reach showMsg.
                    p.dubPage = this;
                });
                //启动  
                webSocketServer.Start();
                if (webSocketServer.IsListening)
                {
                    // Shows the registered service path in msgLabel as confirmation that the
                    // server is listening.
                    foreach (string key in webSocketServer.WebSocketServices.Paths)
                    {
                        showMsg(key);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            #region 远程输入
            try
            {
                //设置回调函数，获取语音识别结果
                callback1 = new CSCallback(CSCallbackFunction);
                SetCallback(callback1);
                //启动语音输入服务
                start("", Properties.Settings.Default.RegisterCode);
            }
            catch { }
            #endregion
        }
        /// <summary>
        /// Page_Loaded can fire again each time the page is shown, so this flag limits fillData and
        /// voiceCard to the first load.
        /// </summary>
        bool isFirstLoad = true;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isFirstLoad)
                return;
            isFirstLoad = false;
            fillData();
            voiceCard();
        }

        /// <summary>
        /// Sound-card selection only applies to playClass 2; in the other modes the whole panel is
        /// collapsed.
        /// </summary>
        private void voiceCard()
        {
            try
            {
                if (Properties.Settings.Default.playClass != 2)
                {
                    this.voiceUG.Visibility = Visibility.Collapsed;
                    return;
                }
                // Checkbox index i maps to output device number i in StartPlay. Boxes from
                // DeviceCount up to 9 are hidden, e.g. with 2 devices, boxes 2 to 9 are hidden.
                // StartPlay skips invisible boxes, and an index past the panel's child count ends
                // the loop through the catch.
                int defaultCount = NAudio.Wave.WaveOut.DeviceCount;
                for (int i = defaultCount; i < 10; i++)
                {
                    this.voiceUG.Children[i].Visibility = Visibility.Hidden;
                }
            }
            catch { }
        }

        #region 加密狗认证

        /// <summary>
        /// Init appends the voices in order and the last two are the offline voices, so the last
        /// two FyrGrid children follow App.isCanOffLine. Init applies the same rule at startup.
        /// </summary>
        private void OnUSBDogInsertOrOuted(int obj)
        {
            try
            {
                int count = this.FyrGrid.Children.Count;
                if (App.isCanOffLine)
                {
                    this.FyrGrid.Children[count - 1].IsEnabled = true;
                    this.FyrGrid.Children[count - 2].IsEnabled = true;
                }
                else
                {
                    this.FyrGrid.Children[count - 1].IsEnabled = false;
                    this.FyrGrid.Children[count - 2].IsEnabled = false;
                }
            }
            catch { }
        }
        #endregion


        #region 数据填充
        /// <summary>
        /// Restores editor text, speed, pitch, voice and volume from text.json, then background
        /// settings from bg.json. Any failure, such as a missing file, missing fields or a null
        /// bgName, silently ends the restore, and the controls not yet reached keep their designer
        /// defaults.
        /// </summary>
        private void fillData()
        {
            try
            {
                string json = JsonFileHelper.Read(System.IO.Path.Combine(Config.commonApplicationData, "text.json"));
                KDXFText2SoundParamter model = JsonConvert.DeserializeObject<KDXFText2SoundParamter>(json);
                richTextBox.Document.Blocks.Clear();
                richTextBox.AppendText(model.Ptext.Trim());
                sliderYusu.Value = model.Speed;
                sliderFyrYinliang_Copy.Value = model.Pitch;
                // Voices are matched by DataContext. Checking one raises Rb_Checked, which updates
                // fyr_ and clears isTransformed.
                foreach (RadioButton rb in this.FyrGrid.Children.OfType<RadioButton>())
                {
                    if (model.Voice_name.Equals(rb.DataContext.ToString()))
                    {
                        rb.IsChecked = true;
                        break;
                    }
                }
                FyrYinliangSlider.Value = model.Volume;
                var bgMusic = JsonConvert.DeserializeObject<BgMusic>(JsonFileHelper.Read(System.IO.Path.Combine(Config.commonApplicationData, "bg.json")));
                this.sliderBgYinliang.Value = bgMusic.bgVolume1;
                this.sliderBgYinliang2.Value = bgMusic.bgVolume2;
                AllBg.IsChecked = bgMusic.isNTimes;
                this.isNTimes = bgMusic.isNTimes;
                bgMusic_ = bgMusic.bgName;
                // Only the first file name is shown. With more files a count suffix is added, e.g.
                // "a.mp3@&@b.mp3" shows a.mp3 followed by the count 2.
                string[] bgMusicArr = bgMusic_.Split(new string[] { "@&@" }, StringSplitOptions.RemoveEmptyEntries);
                FileInfo file = new FileInfo(bgMusicArr[0]);
                bgBtn.Content = file.Name;
                if (bgMusicArr.Length > 1)
                {
                    bgBtn.Content += String.Format("等{0}首背景音乐", bgMusicArr.Length);
                }
                this.BgParameterPanel.IsEnabled = true;
            }
            catch { }
        }
        #endregion


        #region 关闭事件
        /// <summary>
        /// Mirrors fillData: stops remote input, restores the system volumes changed by playback,
        /// and saves the current controls back to text.json and bg.json.
        /// </summary>
        private void OnMainWindowClosed(int obj)
        {
            #region 远程输入

            try
            {
                stopRemoteInput();
            }
            catch { }
            #endregion

            try
            {
                VolumeSetUtil volumeUtil = new VolumeSetUtil();
                // Undoes the volume change that playBtn_Click applies when playback starts.
                volumeUtil.ReSetVolume(Properties.Settings.Default.appVolume, Properties.Settings.Default.otherVolume);

                string ttsJson = System.IO.Path.Combine(Config.commonApplicationData, "text.json");
                string ptext = GetText(richTextBox);
                // Voice_name comes from fyr_, so fillData can re-check the same radio button on
                // the next run.
                KDXFText2SoundParamter pm = new KDXFText2SoundParamter
                {
                    Voice_name = fyr_,
                    Speed = (int)sliderYusu.Value,
                    Volume = (int)FyrYinliangSlider.Value,
                    Pitch = (int)sliderFyrYinliang_Copy.Value,
                    Ptext = ptext
                };
                string json = JsonConvert.SerializeObject(pm);
                TxtUtil.Write(ttsJson, json);

                int bgYinliang = (int)sliderBgYinliang.Value;
                int bgYinliang2 = (int)sliderBgYinliang2.Value;
                var bgMusic = new BgMusic();
                bgMusic.bgName = bgMusic_;
                bgMusic.bgVolume1 = bgYinliang;
                bgMusic.bgVolume2 = bgYinliang2;
                bgMusic.isNTimes = this.isNTimes;
                string bgInfoFile = System.IO.Path.Combine(Config.commonApplicationData, "bg.json");
                string bgMusicStr = JsonConvert.SerializeObject(bgMusic);
                TxtUtil.Write(bgInfoFile, bgMusicStr);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 初始化
        private void Init()
        {
            try
            {
                // App.fyr is a two-column array of voice id and display name, so Length / 2 gives
                // the row count, e.g. 20 cells give 10 voices.
                var cnt = App.fyr.Length / 2;
                // On systems older than major version 6 the "WebTTSWS_" prefix is removed from the
                // ids. The web-voice branches that test this prefix in transformBtn_Click then
                // never match.
                if (System.Environment.OSVersion.Version.Major < 6)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        //去掉发音人名的WebTTSWS_前缀
                        App.fyr[i, 0] = App.fyr[i, 0].Replace("WebTTSWS_", "");
                    }
                }
                for (int k = 0; k < cnt; k++)
                {
                    var rb = new RadioButton();
                    if (!App.isCanOffLine)
                    {
                        // Without the dongle the last two entries are disabled: with cnt = 10, k >
                        // 7 covers k = 8 and 9.
                        if (k > cnt - 3)//离线语音包
                        {
                            rb.IsEnabled = false;
                        }
                    }
                    rb.GroupName = "fyr";
                    // The handler is attached before IsChecked is set below, so checking the first
                    // button already sets fyr_.
                    rb.Checked += Rb_Checked;
                    rb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    rb.Content = App.fyr[k, 1];
                    rb.DataContext = App.fyr[k, 0];
                    this.FyrGrid.Children.Add(rb);
                    // The buttons fill a four-column grid row by row, e.g. k = 5 goes to row 1,
                    // column 1. Each row's first cell gets a small left margin.
                    int m = k / 4;
                    int n = k % 4;
                    if (n == 0)
                    {
                        rb.Margin = new Thickness(3, 0, 0, 0);
                    }
                    Grid.SetRow(rb, m);
                    Grid.SetColumn(rb, n);
                    if (k == 0)
                    {
                        rb.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 选择播音员
        /// <summary>
        /// Records the chosen voice and invalidates the previous synthesis. In multi-voice mode it
        /// also inserts a red header such as "{语速50，音量100，语调50，Name}：" at the caret;
        /// transformBtn_Click's regex looks for this pattern to detect multi-voice text.
        /// </summary>
        private void Rb_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                fyr_ = rb.DataContext.ToString();
                isTransformed = false;
                if (duorenCheckBox.IsChecked == true)//多人配音
                {
                    string fyrName = rb.Content.ToString();
                    int yusu = (int)sliderYusu.Value;
                    // The header always carries volume 100; the overall voice volume is applied
                    // after synthesis instead.
                    int yinliang = 100;
                    int yudiao = (int)sliderFyrYinliang_Copy.Value;
                    string peise = "{" + string.Format("语速{0}，音量{1}，语调{2}，{3}", yusu, yinliang, yudiao, fyrName) + "}：";
                    InsertFYR("\r\n" + peise + "\r");
                    string text = GetText(richTextBox);
                    // Leading whitespace is trimmed so that a header inserted at the very start
                    // does not leave an empty first line. SetText writes the whole text back as
                    // plain text.
                    text = text.TrimStart();
                    SetText(text);
                }
            }
            catch { }
        }
        #endregion

        #region 停顿按钮

        /// <summary>
        /// Pause markers are inserted after the current selection. For "WebTTSWS_" voices, the 0.5
        /// s and 1 s markers are rewritten to (p500) and (p1000) before synthesis; other markers go
        /// to the synthesizer unchanged.
        /// </summary>
        private void halfBtn_Click(object sender, RoutedEventArgs e)
        {
            Insert("[0.5秒]");
        }

        private void oneBtn_Click(object sender, RoutedEventArgs e)
        {
            Insert("[1秒]");
        }

        private void twoBtn_Click(object sender, RoutedEventArgs e)
        {
            Insert("[2秒]");
        }

        private void thirtyBtn_Click(object sender, RoutedEventArgs e)
        {
            Insert("[30秒]");
        }

        private void sixtyBtn_Click(object sender, RoutedEventArgs e)
        {
            Insert("[60秒]");
        }
        #endregion


        /// <summary>
        /// True only while out.wav matches the current text and controls. Every slider, text, voice
        /// or background change clears it, and only a worker run that finishes without an exception
        /// sets it.
        /// </summary>
        bool isTransformed = false;

        #region 语音合成
        /// <summary>
        /// Validates the input, snapshots every control value on the UI thread, then runs
        /// background concatenation, speech synthesis and mixing in a thread-pool delegate. It
        /// finally re-enables the buttons through the dispatcher and, if a play or schedule click
        /// was waiting, resumes that click.
        /// </summary>
        private void transformBtn_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(this.Dispatcher.Thread.ManagedThreadId);
            Console.WriteLine(System.Windows.Application.Current.Dispatcher.Thread.ManagedThreadId);

            #region 合成检查
            // The editor can only be read on the UI thread, so the text is captured here and the
            // worker uses only this copy.
            var content = GetText(richTextBox);//这里不适合离开UI线程
            // Matches the role headers inserted by Rb_Checked; any match marks the text as
            // multi-voice, which always goes through the online registration checks below.
            Regex regex = new Regex(@"\{语速.*?音量.*?语调.*?\}：", RegexOptions.IgnoreCase);
            MatchCollection matchResult = regex.Matches(content);
            bool hasMultiVoice = false;
            if (matchResult.Count > 0)
            {
                hasMultiVoice = true;
            }
            // Empty text is allowed only when background music is chosen; the output is then just
            // the background.
            if (string.IsNullOrWhiteSpace(content) && (bgMusic_ == null))
            {
                this.showMsg("请先在空白处输入您的文字内容");
                return;
            }
            // Caps the text at 1600 characters. The count includes line breaks, which GetText
            // returns as CRLF pairs.
            if (content.Length > 1600)
            {
                MessageBox.Show("内容过长,最多800字(1600字符)");
                return;
            }

            //合成检查
            if (fyr_.StartsWith("local_") && !App.isCanOffLine)
            {
                MessageBox.Show("离线发音人需插入加密狗才能使用");
                return;
            }

            if (fyr_.StartsWith("local_") && !App.isHasLocalVoiceFile())
            {
                MessageBox.Show("请先联系软件厂商获取离线语音包");
                return;
            }

            // The registration checks are skipped only for single-voice offline synthesis with the
            // dongle and voice package present; every other case goes through them.
            if (!App.isCanOffLine || hasMultiVoice || !fyr_.StartsWith("local_") || !App.isHasLocalVoiceFile())
            {
                if (!Properties.Settings.Default.isRegistered)
                {
                    // Unregistered copies are limited to 60 characters of text.
                    if (content.Length > 60)
                    {
                        MessageBox.Show("未注册用户转换字数不能超过40");
                        return;
                    }
                }
                if (!Properties.Settings.Default.isRegistered)
                {
                    // TryNum is incremented after every worker run, successful or not, so
                    // unregistered users get ten runs in total.
                    if (Properties.Settings.Default.TryNum >= 10)
                    {
                        MessageBox.Show("试用次数超过限制，最多10次");
                        return;
                    }
                }
                if (Properties.Settings.Default.isRegistered)
                {
                    // Registered copies are verified online on each synthesis; the response must
                    // contain "success".
                    string result = OperateHttpWeb.Verification();
                    if (result.IndexOf("success") == -1)
                    {
                        MessageBox.Show("您已经退出登录，请重新注册");
                        return;
                    }
                }
            }
            #endregion

            // Clicking msgLabel during a long run opens the link in msgLabel_MouseLeftButtonDown.
            msgLabel.Content = "正在转换...长时间不出结果请点击这里";
            // Volume is fixed at 100 for synthesis; the user's voice volume is kept separately as
            // totalVolume and applied to the final file.
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter
            {
                Voice_name = fyr_,
                Speed = (int)sliderYusu.Value,
                Volume = 100,
                Pitch = (int)sliderFyrYinliang_Copy.Value,
            };
            int totalVolume = (int)FyrYinliangSlider.Value;
            if (paramter.Voice_name.StartsWith("WebTTSWS_"))
            {
                content = content.Replace("[1秒]", "(p1000)");
                content = content.Replace("[0.5秒]", "(p500)");
            }
            // Expands the dialogue markers produced by HudongBtn_Click into role headers with
            // fixed speed, volume, pitch and voice.
            content = content.Replace("[男:]", "{语速50，音量100，语调50，播报男2(推荐)}：");
            content = content.Replace("[女:]", "{语速50，音量100，语调50，播报女1(推荐)}：");
            paramter.Ptext = content;
            string bgFileName = null;
            // With no background chosen, isWbjy is forced on and stays on until a background is
            // picked in bgBtn_Click or by a remote command.
            if (this.isWbjy || this.bgMusic_ == null)
            {
                bgFileName = null;
                this.isWbjy = true;
            }
            else
            {
                bgFileName = this.bgMusic_;
            }
            int bgVolume = (int)sliderBgYinliang.Value;
            int bgVolume2 = (int)sliderBgYinliang2.Value;
            // These buttons stay disabled until the dispatcher callback at the end of the worker,
            // so a second synthesis cannot overlap this one.
            transformBtn.IsEnabled = false;
            play2Btn.IsEnabled = false;
            playBtn.IsEnabled = false;
            exportBtn.IsEnabled = false;
            this.importBtn.IsEnabled = false;
            // Whichever playback mode is active is stopped before out.wav is regenerated, and the
            // play button is reset to its idle state.
            if (2 == Properties.Settings.Default.playClass)//防止薄存
                this.StopPlay();
            else if (Properties.Settings.Default.playClass == 0)//升级winxp之前的播放方式
            {
                if (player != null)
                {
                    player.Stop();
                    player = null;
                }
            }
            else
            {
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer.Dispose();
                }
            }
            playTB.Text = "播放";
            playImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/Icon/play.png"));
            // Every value the delegate needs is captured above; from here on it touches UI
            // elements only through showMsg and the dispatcher.
            Action action = () =>
            {
                try
                {
                //背景配乐
                string bgFilePath = concatBg(bgFileName);
                //试听 直接复制
                if (string.IsNullOrWhiteSpace(content))
                {
                    string outWav = Path.Combine(Config.commonApplicationData, "out.wav");
                    if (totalVolume > 100)
                    {
                        float volume = totalVolume * 4.0f / 100;
                        FFmpegUtil.increaseVolume(bgFilePath, outWav, volume);
                    }
                    else
                    {
                        File.Copy(bgFilePath, outWav, true);
                    }
                    // The GUID copy under temp keeps this result after later runs overwrite
                    // out.wav; its path becomes workId_ and the first column of the works row.
                    string guId = Path.Combine(Config.commonApplicationData, @"temp\out" + Guid.NewGuid().ToString("N") + ".wav");
                    File.Copy(outWav, guId);
                    var bgArr = bgMusic_.Split(new string[] { "@&@" }, StringSplitOptions.RemoveEmptyEntries);
                    var name = new FileInfo(bgArr[0]).Name;
                    if (bgArr.Length > 1)
                    {
                        name = name + string.Format("等{0}首背景音乐", bgArr.Length);
                    }
                    // Unlike doDub, this row stores the background paths joined by ";" in the
                    // column where doDub stores the role parts.
                    string bgFilePath2 = bgMusic_.Replace("@&@", ";");
                    SqLiteFactory.GetInstance().InsertValues("works", new string[] { guId, paramter.Voice_name, paramter.Speed.ToString(), paramter.Volume.ToString(), paramter.Pitch.ToString(), paramter.Rdn.ToString(), paramter.Ptext, bgFileName, "机器合成", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString(), "完成", name, bgFilePath2, "", bgVolume.ToString(), bgVolume2.ToString() });
                    workId_ = guId;
                    showMsg("合成完成。");
                }
                else
                {
                    // doDub rethrows its errors, so a failed synthesis goes to the catch below and
                    // isTransformed stays false.
                    doDub(paramter, bgVolume, bgVolume2, bgFilePath, totalVolume);
                }
                isTransformed = true;
                }
                catch (Exception ex)
                {
                    //合成失败，不播放旧的音频
                    isTransformed = false;
                    // Cancels the pending auto-play, so a failed run never plays the old out.wav.
                    this._afterTransformed = 0;
                    showMsg(ex.Message);
                }
                // Runs at idle priority on the UI thread after the worker; it always re-enables
                // the buttons and counts a try, even after a failure.
                this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new System.Action(delegate ()
                {
                    transformBtn.IsEnabled = true;
                    play2Btn.IsEnabled = true;
                    playBtn.IsEnabled = true;
                    exportBtn.IsEnabled = true;
                    this.importBtn.IsEnabled = true;
                    Properties.Settings.Default.TryNum++;
                    Properties.Settings.Default.Save();
                    // Resumes the click that started this synthesis; isTransformed is now true, so
                    // the resumed click plays or schedules instead of synthesizing again.
                    if (this._afterTransformed == 1)
                    {
                        this._afterTransformed = 0;
                        this.playBtn_Click(sender, e);
                    }
                    else if (this._afterTransformed == 2)
                    {
                        this._afterTransformed = 0;
                        this.play2Btn_Click(sender, e);
                    }
                }));

            };
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// isHandStop is set first because Stop raises PlaybackStopped, and Dd_PlaybackStopped
        /// would otherwise restart a looping output. Each output and its reader are disposed
        /// together.
        /// </summary>
        private void StopPlay()
        {
            isHandStop = true;
            if (this.waveOuts == null)
                return;
            foreach (var waveOut in waveOuts)
            {
                waveOut.Stop();
                waveOut.Dispose();
                waveReaders[waveOut].Dispose();
            }
            waveReaders.Clear();
            this.waveOuts = null;
        }

        /// <summary>
        /// Opens a separate reader on out.wav for each checked, visible sound-card box and plays it
        /// on device number i, so all chosen cards play the same file at the same time.
        /// </summary>
        private void StartPlay()
        {
            isHandStop = false;
            if (waveOuts == null)
                waveOuts = new List<NAudio.Wave.WaveOut>(10);
            string outWav = Path.Combine(Config.commonApplicationData, "out.wav");
            for (int i = 0; i < voiceUG.Children.Count; i++)
            {
                var cb = voiceUG.Children[i] as System.Windows.Controls.CheckBox;
                if (cb.IsChecked == true && cb.IsVisible)
                {
                    var mp = new NAudio.Wave.MediaFoundationReader(outWav);
                    var waveOut = new NAudio.Wave.WaveOut();
                    waveOut.Volume = 1f;
                    waveOut.DeviceNumber = i;
                    waveOut.Init(mp);
                    waveOut.Play();
                    // PlaybackStopped drives looping through Dd_PlaybackStopped; the reader is
                    // stored so that StopPlay can dispose it.
                    waveOut.PlaybackStopped += Dd_PlaybackStopped;
                    waveOuts.Add(waveOut);
                    waveReaders[waveOut] = mp;
                }
            }
        }

        /// <summary>
        /// When looping is on, the output that finished is restarted with a new reader, because the
        /// old one is at the end of the file. The dictionary entry is replaced so StopPlay disposes
        /// the current reader.
        /// </summary>
        private void Dd_PlaybackStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            try
            {
                if (isHandStop)
                    return;
                if (!isRepeatPlay)
                    return;
                string outWav = Path.Combine(Config.commonApplicationData, "out.wav");
                waveReaders[sender as NAudio.Wave.WaveOut].Dispose();
                var mp = new NAudio.Wave.MediaFoundationReader(outWav);
                waveReaders[sender as NAudio.Wave.WaveOut] = mp;
                (sender as NAudio.Wave.WaveOut).Init(mp);
                (sender as NAudio.Wave.WaveOut).Play();
            }
            catch { }
        }




        /// <summary>
        /// Joins one or more "@&amp;@"-separated background files into concatBg.wav and returns its
        /// path. Any exception returns null, which callers treat as no background file.
        /// </summary>
        private string concatBg(string bgFileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(bgFileName))
                {
                    return null;
                }
                string outWav = Path.Combine(Config.commonApplicationData, "concatBg.wav");
                string[] fNames = bgFileName.Split(new string[] { "@&@" }, StringSplitOptions.RemoveEmptyEntries);
                // From major version 6, files are converted to 16 kHz, 16-bit stereo WAV in temp;
                // a file already in that format keeps its original path because continue skips the
                // reassignment.
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    for (int i = 0; i < fNames.Length; i++)
                    {
                        string resampleWav = Path.Combine(Config.commonApplicationData, string.Format(@"temp//resample{0}.wav", i));
                        using (var rd = new NAudio.Wave.MediaFoundationReader(fNames[i]))
                        {
                            if (rd.WaveFormat.Equals(new NAudio.Wave.WaveFormat(16000, 16, 2)))//双声道， 即2! 而不是1！
                            {
                                continue;
                            }
                            // Each converted file gets an indexed name, e.g. the third input
                            // becomes temp//resample2.wav, so inputs never overwrite each other.
                            using (var resampler = new NAudio.Wave.MediaFoundationResampler(rd, new NAudio.Wave.WaveFormat(16000, 16, 2)))
                            {
                                NAudio.Wave.WaveFileWriter.CreateWaveFile(resampleWav, resampler);
                            }
                        }
                        fNames[i] = resampleWav;
                    }
                    if (File.Exists(outWav))
                    {
                        File.Delete(outWav);
                    }
                    // CombineWav writes the header from the first file's format, so all inputs
                    // must already share it; the conversion above ensures that.
                    CombineWav(fNames.ToList(), outWav);
                }
                else
                {
                    // On older systems, MP3s are converted to 16 kHz, 16-bit mono through ffmpeg,
                    // other files are copied as they are to temp{i}.wav, and ffmpeg joins the
                    // results.
                    for (int i = 0; i < fNames.Length; i++)
                    {
                        string resampleWav = Path.Combine(Config.commonApplicationData, string.Format(@"temp{0}.wav", i));
                        if (fNames[i].ToLower().EndsWith(".mp3"))
                        {
                            elteNia.util.FFmpegUtil.Convert(fNames[i], resampleWav, 16000, 16, 1, false);
                        }
                        else
                        {
                            if (System.IO.File.Exists(resampleWav))
                            {
                                System.IO.File.Delete(resampleWav);
                            }
                            File.Copy(fNames[i], resampleWav);
                        }
                        fNames[i] = resampleWav;
                    }
                    FFmpegUtil.join(fNames.ToList(), outWav);
                }
                return outWav;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Concatenates PCM WAV files into outputfullName. The first file is opened only to read
        /// the output format and is then read again inside the loop.
        /// </summary>
        private void CombineWav(List<string> inputFiles, string outputfullName)
        {
            NAudio.Wave.WaveStream reader = NAudio.Wave.WaveFormatConversionStream.CreatePcmStream(new NAudio.Wave.WaveFileReader(inputFiles[0]));
            using (var writer = new NAudio.Wave.WaveFileWriter(outputfullName, reader.WaveFormat))
            {
                reader.Dispose();
                foreach (string fname in inputFiles)
                {
                    reader = NAudio.Wave.WaveFormatConversionStream.CreatePcmStream(new NAudio.Wave.WaveFileReader(fname));
                    // Each input is read whole into memory with a buffer the size of its stream;
                    // the int cast limits a single file to int.MaxValue bytes.
                    byte[] buffer = new byte[reader.Length];
                    reader.Position = 0;
                    reader.Read(buffer, 0, (int)reader.Length);
                    writer.Write(buffer, 0, buffer.Length);
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Toggles playback based on the button text: "播放" starts and "停止" stops. Starting without
        /// a current synthesis triggers one and comes back here afterwards through
        /// _afterTransformed = 1.
        /// </summary>
        private void playBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Playback from this page is refused while Config.concurrentQueue still holds
                // items.
                if (Config.concurrentQueue.Count > 0)
                {
                    MessageBox.Show("请等待播放任务完成");
                    return;
                }
                if ("播放".Equals(this.playTB.Text))
                {
                    // Any playback already running in the current mode is stopped before a new one
                    // starts.
                    if (2 == Properties.Settings.Default.playClass)
                    {
                        this.StopPlay();
                    }
                    else if (Properties.Settings.Default.playClass == 0)
                    {
                        if (player != null)
                        {
                            player.Stop();
                            player = null;
                        }
                    }
                    else
                    {
                        if (mediaPlaer != null)
                        {
                            mediaPlaer.Stop();
                            mediaPlaer.Dispose();
                        }
                    }
                    // If the click is a resumed one after synthesis, isTransformed is already true
                    // and playback starts at once.
                    if (isTransformed)
                    {
                        if (2 == Properties.Settings.Default.playClass)
                        {
                            this.StartPlay();
                        }
                        else if (Properties.Settings.Default.playClass == 0)
                        {
                            if (player == null)
                            {
                                player = new MediaPlayer();
                                player.Volume = 1.00;
                                player.MediaEnded += Player_MediaEnded;
                            }
                            string outWav = Path.Combine(Config.commonApplicationData, "out.wav");
                            player.Open(new Uri(outWav, UriKind.Absolute));
                            player.Play();
                        }
                        else
                        {
                            // In SoundPlayer mode the player is only prepared here; Play or
                            // PlayLooping is called below, after the volume is adjusted.
                            mediaPlaer = new SoundPlayer();
                            string outWav = Path.Combine(Config.commonApplicationData, "out.wav");
                            mediaPlaer.SoundLocation = outWav;
                        }
                    }
                    else
                    {
                        this._afterTransformed = 1;
                        this.transformBtn_Click(sender, e);
                        // If the transform button is still enabled, validation rejected the
                        // request before the worker started, so the pending auto-play is
                        // cancelled.
                        if (transformBtn.IsEnabled)//未开始合成
                            this._afterTransformed = 0;
                        return;
                    }
                    //调节音量
                    VolumeSetUtil volumeUtil = new VolumeSetUtil();
                    volumeUtil.SetVolume(Properties.Settings.Default.appVolume, Properties.Settings.Default.otherVolume);

                    // Sets the shared player's volume to the ratio of the two saved volume
                    // settings, e.g. otherVolume 30 and appVolume 100 give 0.3.
                    CMediaPlayer.GetInstace(0).SetVolume((double)Properties.Settings.Default.otherVolume / (double)Properties.Settings.Default.appVolume);
                    string text = GetText(richTextBox);
                    if (1 == Properties.Settings.Default.playClass)
                    {
                        // Only SoundPlayer loops by itself; the other two modes loop through their
                        // playback-ended handlers.
                        if (isRepeatPlay)
                        {
                            mediaPlaer.PlayLooping();
                        }
                        else
                        {
                            mediaPlaer.Play();
                        }
                    }

                    this.playTB.Text = "停止";
                    this.playImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/Pause.png"));
                }
                else if ("停止".Equals(this.playTB.Text))
                {
                    // Stopping restores the button, the system volumes and the shared player's
                    // volume to 1. For playClass 0 the player is set to null, and it is recreated
                    // on the next start.
                    if (2 == Properties.Settings.Default.playClass)
                    {
                        this.StopPlay();
                    }
                    else if (Properties.Settings.Default.playClass == 0)
                    {
                        player.Stop();
                        player = null;
                    }
                    else
                    {
                        mediaPlaer.Stop();
                    }
                    this.playTB.Text = "播放";
                    this.playImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/Icon/play.png"));
                    VolumeSetUtil volumeUtil = new VolumeSetUtil();
                    volumeUtil.ReSetVolume(Properties.Settings.Default.appVolume, Properties.Settings.Default.otherVolume);

                    CMediaPlayer.GetInstace(0).SetVolume(1);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loop handler for the MediaPlayer mode: reopens out.wav from the start when repeat is on
        /// and StopPlay has not set isHandStop.
        /// </summary>
        private void Player_MediaEnded(object sender, EventArgs e)
        {
            try
            {
                if (isHandStop)
                    return;
                if (!isRepeatPlay)
                    return;
                string outWav = Path.Combine(Config.commonApplicationData, "out.wav");
                player.Open(new Uri(outWav, UriKind.Absolute));
                player.Play();
            }
            catch { }
        }

        #endregion

        #region 导入文本
        /// <summary>
        /// Replaces the whole editor with the chosen text file; the working directory is restored
        /// because the file dialog can change it.
        /// </summary>
        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string dir = System.Environment.CurrentDirectory;
                var fileDialog = new Microsoft.Win32.OpenFileDialog();
                fileDialog.Filter = "文本文件|*.txt;";
                if (fileDialog.ShowDialog() == true)
                {
                    string text = TxtUtil.TxtRead(fileDialog.FileName);
                    SetText(text);
                }
                System.Environment.CurrentDirectory = dir;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("导入失败" + ex.Message);
            }
        }

        #endregion


        #region 关于我们链接

        /// <summary>
        /// Opens a web page in the default browser; errors are ignored.
        /// </summary>
        private void msgLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://shop.example");
            }
            catch { }
        }

        #endregion

        #region 公用方法
        /// <summary>
        /// The null check is needed because ValueChanged can fire while XAML is still loading,
        /// before the label exists. Each slider handler also invalidates the last synthesis.
        /// </summary>
        private void sliderYusu_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (null != labelYusu)
            {
                int value = (int)e.NewValue;
                this.labelYusu.Content = "" + value;
            }
            this.isTransformed = false;
        }

        private void sliderBgYinliang_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (null != labelBgYinliang)
            {
                int value = (int)e.NewValue;
                this.labelBgYinliang.Content = "" + value;
            }
            this.isTransformed = false;
        }

        private void label1_Copy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var win = new BgMusicWindow();
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ShowDialog();
        }

        /// <summary>
        /// Clears the built-in welcome text only if it is still unchanged, including the trailing
        /// CRLF that TextRange.Text adds, and then reveals the pause-marker buttons.
        /// </summary>
        private void FlowDocument_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string defText = "欢迎使用好声科配音专家，我们专注语音识别、语音合成软件，淘宝搜声科科技2017。\r\n";
            string text = GetText(richTextBox);
            if (defText.Equals(text))
            {
                richTextBox.Document.Blocks.Clear();
            }
            ShowBtn();
        }

        /// <summary>
        /// Any edit, including programmatic ones from SetText or Insert, marks out.wav as stale.
        /// </summary>
        private void richTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.isTransformed = false;
        }

        private void playBtn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("是否开启重复播放", "播放设置", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                isRepeatPlay = true;
            }
            else
            {
                isRepeatPlay = false;
            }
        }



        private void sliderFyrYinliang_Copy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (null != labelFyrYinliang_Copy)
            {
                int value = (int)e.NewValue;
                this.labelFyrYinliang_Copy.Content = "" + value;
            }
            this.isTransformed = false;
        }

        private void sliderBgYinliang2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (null != labelBgYinliang2)
            {
                int value = (int)e.NewValue;
                this.labelBgYinliang2.Content = "" + value;
            }
            this.isTransformed = false;
        }

        private void label1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var win = new AuditionWindow();
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Returns the plain text of the whole document, with paragraph breaks as "\r\n".
        /// </summary>
        private string GetText(RichTextBox richTextBox)
        {
            TextRange demoReader = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            return demoReader.Text;
        }

        /// <summary>
        /// Replaces the whole document with plain text, which drops all formatting such as the red
        /// headers.
        /// </summary>
        private void SetText(string str)
        {
            TextRange demoReader = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            demoReader.Text = str;
        }

        private void ShowBtn()
        {
            this.halfBtn.Visibility = Visibility.Visible;
            this.oneBtn.Visibility = Visibility.Visible;
            this.twoBtn.Visibility = Visibility.Visible;
            this.thirtyBtn.Visibility = Visibility.Visible;
            this.sixtyBtn.Visibility = Visibility.Visible;
        }

        #region 合成音频
        /// <summary>
        /// Synthesizes the voice through Text2Sound, mixes the speech file with the background,
        /// boosts the volume if needed, and records the result. Exceptions are rethrown so
        /// transformBtn_Click knows the run failed.
        /// </summary>
        private void doDub(KDXFText2SoundParamter fyrParam, int bgVolume, int bgVolume2, string bgFileName, int totalVolume)
        {
            try
            {

                // Synthesis always uses 16 kHz, gb2312 text encoding and Rdn 2; speed, pitch,
                // voice and volume come from the caller's snapshot.
                var paramter = new KDXFText2SoundParamter
                {
                    Pitch = fyrParam.Pitch,
                    Rdn = 2,
                    Speed = fyrParam.Speed,
                    Sample_rate = 16000,
                    Text_encoding = "gb2312",
                    Voice_name = fyrParam.Voice_name,
                    Volume = fyrParam.Volume,
                    Ptext = fyrParam.Ptext
                };
                string out_file = Path.Combine(Config.commonApplicationData, "tts_sample.wav");
                Text2Sound business = new Text2Sound();
                // Per-role parts are copied over; the mixer later uses them to compute silence
                // lengths.
                paramter.setAllPart(fyrParam.getAllPart());//传递分角色数据
                showMsg("开始配音...");
                business.DoText2Sound(paramter);
                showMsg("正在配音...");
                // The mixer reads the speech from tts_sample.wav at the synthesis volume, together
                // with the background files and its two volumes; its result is read back from
                // out.wav below.
                MixProperties fyrMixProperties = new MixProperties();
                fyrMixProperties.FileName = out_file;
                fyrMixProperties.Volume = fyrParam.Volume;
                MixProperties bgMixProperties = new MixProperties();
                bgMixProperties.FileName = bgFileName;
                bgMixProperties.Volume = bgVolume;
                bgMixProperties.Volume2 = bgVolume2;
                MixSoundAndBackground mixBusiness = new MixSoundAndBackground(fyrMixProperties, bgMixProperties);
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    mixBusiness.doMix(paramter.getAllPart(), this.isWbjy, this.isNTimes);//分角色数据，用来计算静音时间
                }
                else
                {
                    mixBusiness.doMix4XP(paramter.getAllPart(), this.isWbjy, this.isNTimes);//分角色数据，用来计算静音时间
                }
                string guId = Path.Combine(Config.commonApplicationData, @"temp\out" + Guid.NewGuid().ToString("N") + ".wav");
                string outWav = Path.Combine(Config.commonApplicationData, "out.wav");
                // Above 100 the voice volume is applied as an ffmpeg gain of totalVolume * 4 / 100
                // into out1.wav, e.g. 120 gives 4.8. If that file exists it replaces out.wav.
                if (totalVolume > 100)
                {
                    string outWavFile = Path.Combine(Config.commonApplicationData, "out1.wav");
                    float volume = totalVolume * 4.0f / 100;
                    elteNia.util.FFmpegUtil.increaseVolume(outWav, outWavFile, volume);
                    if (File.Exists(outWavFile))
                    {
                        File.Copy(outWavFile, outWav, true);
                    }
                }
                File.Copy(outWav, guId);
                string parts = JsonConvert.SerializeObject(paramter.getAllPart());
                // The display name is the first 20 characters plus "..." for longer text, e.g. a
                // 25-character text keeps its first 20 characters.
                string shortName = paramter.Ptext.Length > 20 ? paramter.Ptext.Substring(0, 20) + "..." : paramter.Ptext;
                SqLiteFactory.GetInstance().InsertValues("works", new string[] { guId, paramter.Voice_name, paramter.Speed.ToString(), paramter.Volume.ToString(), paramter.Pitch.ToString(), paramter.Rdn.ToString(), paramter.Ptext, bgFileName, "机器合成", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString(), "完成", shortName, parts, "", bgVolume.ToString(), bgVolume2.ToString() });
                workId_ = guId;
                showMsg("配音完成。");
            }
            catch (Exception ex)
            {
                this.showMsg(ex.Message);
                // Matches the localized access-denied exception text and adds a hint to run as
                // administrator; the error is then rethrown to the worker.
                if (ex.Message.Contains("对路径") && ex.Message.Contains("访问被拒绝"))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new System.Action(delegate ()
                    {
                        System.Windows.MessageBox.Show("请以管理员身份运行程序或删除该文件重试");
                    }));
                }
                throw;
            }
        }

        #endregion
        /// <summary>
        /// Shows a status message and also serves as the entry point for remote commands:
        /// "PlayText:" followed by JSON (Substring(9) drops the 9-character prefix) and "StopPlay".
        /// Other text is posted to msgLabel through the dispatcher, so any thread can call it.
        /// </summary>
        public void showMsg(string msg)
        {
            if (msg.StartsWith("PlayText:"))
            {
                PlayText(msg.Substring(9));
                return;
            }
            if (msg.Equals("StopPlay"))
            {
                StopPlay4Websocket();
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new System.Action(delegate ()
            {
                msgLabel.Content = msg;
            }));
        }

        /// <summary>
        /// Reopens the remote-command gate and, if something is playing, stops it by simulating a
        /// click on the play button.
        /// </summary>
        private void StopPlay4Websocket()
        {
            isCanPlayFromWebsocket = true;//开始接受语音合成任务
            this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new System.Action(delegate ()
            {
                msgLabel.Content = "收到停止命令";
                if ("停止".Equals(this.playTB.Text))
                {
                    this.playBtn_Click(null, null);
                }
            }));
        }

        /// <summary>
        /// The gate is closed before the JSON is parsed, so later commands are ignored until
        /// "StopPlay". The task's settings are copied into the controls only when the page is idle;
        /// the resulting playBtn_Click sees isTransformed cleared and synthesizes before playing.
        /// </summary>
        private void PlayText(string v)
        {
            if (!isCanPlayFromWebsocket)
                return;
            isCanPlayFromWebsocket = false;
            TaskDub task = JsonConvert.DeserializeObject<TaskDub>(v);
            this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new System.Action(delegate ()
            {
                msgLabel.Content = "收到播报命令";
                if ("播放".Equals(this.playTB.Text))
                {
                    //文字内容
                    SetText(task.content);
                    //文字发音人
                    this.sliderYusu.Value = task.fyrYusu;
                    this.sliderFyrYinliang_Copy.Value = task.fyrYudiao;
                    foreach (RadioButton rb in this.FyrGrid.Children.OfType<RadioButton>())
                    {
                        if (task.fyr.Equals(rb.DataContext.ToString()))
                        {
                            rb.IsChecked = true;
                            break;
                        }
                    }
                    FyrYinliangSlider.Value = task.fyrYinliang;
                    //背景音乐
                    this.sliderBgYinliang.Value = task.bgYinliang1;
                    this.sliderBgYinliang2.Value = task.bgYinliang2;
                    // bgAll == 1 turns on both the AllBg checkbox and isNTimes; any other value
                    // turns both off.
                    AllBg.IsChecked = task.bgAll == 1 ? true : false;
                    this.isNTimes = task.bgAll == 1 ? true : false;
                    // GetBG downloads the background before this code continues; a null or empty
                    // result means the task plays without background.
                    this.bgMusic_ = GetBG(task.bgmusic);
                    if (!string.IsNullOrWhiteSpace(bgMusic_))
                    {
                        FileInfo file = new FileInfo(bgMusic_.Split(new string[] { "@&@" }, StringSplitOptions.RemoveEmptyEntries)[0]);
                        bgBtn.Content = file.Name;
                        this.BgParameterPanel.IsEnabled = true;
                        this.isWbjy = false;
                    }
                    else
                    {
                        bgBtn.Content = "";
                        this.isWbjy = true;
                    }
                    //播放
                    this.playBtn_Click(null, null);
                }
            }));
        }

        /// <summary>
        /// Finds the online background whose id matches the "bg-" form, e.g. "bg-12" matches id 12;
        /// returns null when none matches.
        /// </summary>
        private sing_broadcast.Model.AudioModel getAudio(string bgmusic)
        {
            sing_broadcast.Model.AudioModel result = null;
            var list = App.GetAllWebBG();
            foreach (var aItem in list)
            {
                if (bgmusic.Equals("bg-" + aItem.id))
                {
                    result = aItem;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves a remote background name to a local file in the OnlineMusic folder and
        /// downloads it there. Names not in the online list are used as a file name with spaces and
        /// colons removed, next to a URL built from the raw name.
        /// </summary>
        private string GetBG(string bgmusic)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(bgmusic))
                    return null;
                var aItem = getAudio(bgmusic);
                string dirFile = System.AppDomain.CurrentDomain.BaseDirectory + "OnlineMusic\\";
                string fileName = "";
                string url = "";
                if (aItem == null)
                {
                    fileName = dirFile + bgmusic.Replace(" ", "").Replace(":", "");
                    url = "https://files.example/" + bgmusic;
                }
                else
                {
                    fileName = dirFile + aItem.name;
                    url = "https://music.example/music/" + aItem.url;
                }
                string fullDir = Path.GetFullPath(dirFile);
                string fullName = Path.GetFullPath(fileName);
                // The resolved path must lie strictly inside OnlineMusic, so names such as "..\x"
                // that resolve outside it, or to the folder itself, return null without
                // downloading.
                if (fullName.Length <= fullDir.Length || !fullName.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase))
                    return null;
                fileName = fullName;
                OperateHttpWeb.HttpDownload(url, fileName);
                return fileName;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Replaces the selection with itself plus the marker, so selected text is kept and the
        /// marker follows it; with an empty selection this inserts at the caret.
        /// </summary>
        private void Insert(string text)
        {
            if (null != richTextBox.Selection)
            {
                richTextBox.Selection.Text = richTextBox.Selection.Text + text;
            }
        }

        /// <summary>
        /// Same insertion as Insert, but the new selection is colored red so the voice header
        /// stands out.
        /// </summary>
        private void InsertFYR(string text)
        {
            if (null != richTextBox.Selection)
            {
                richTextBox.Selection.Text = richTextBox.Selection.Text + text;
                richTextBox.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Red);
            }
        }

        /// <summary>
        /// On major version 6 and later, checks that Media Foundation can open the file and reports
        /// the reason if it cannot; on older systems it always returns true.
        /// </summary>
        private bool TryOpenInputFile(string file)
        {
            bool result = false;
            try
            {
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    using (var reader = new NAudio.Wave.MediaFoundationReader(file))
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("Not a supported input file ({0})", ex.Message));
            }
            return result;
        }

        #region 文本输入功能

        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = GetText(richTextBox);
                Clipboard.SetText(text);
                MessageBox.Show("复制成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错了" + ex);
            }
        }

        /// <summary>
        /// Clipboard text is trimmed and appended to the end of the document, not inserted at the
        /// caret.
        /// </summary>
        private void PasteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = Clipboard.GetText();
                richTextBox.AppendText(text.Trim());
            }
            catch (Exception ex)
            {
                showMsg(ex.Message);
            }
        }

        /// <summary>
        /// A confirmed template replaces the whole document with a single paragraph.
        /// </summary>
        private void TextTemplateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                TextTemplateWindow window = new TextTemplateWindow();
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (window.ShowDialog() == true)
                {
                    richTextBox.Document.Blocks.Clear();
                    Paragraph para = new Paragraph();
                    para.Inlines.Add(window.TemplateContent);
                    richTextBox.Document.Blocks.Add(para);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错误" + ex.Message);
            }
        }

        /// <summary>
        /// Appends the text to 我的.txt in the txt folder, with a blank line between entries, using
        /// the system's default ANSI encoding.
        /// </summary>
        private void Save2TextTemplateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = GetText(richTextBox);
                if (string.IsNullOrWhiteSpace(str))
                {
                    showMsg("内容为空");
                    return;
                }
                string myTxtFile = Path.Combine(Config.commonApplicationData, @"txt//我的.txt");
                if (File.Exists(myTxtFile))
                {
                    File.AppendAllText(myTxtFile, "\r\n\r\n" + str, Encoding.Default);
                }
                else
                {
                    File.WriteAllText(myTxtFile, str, Encoding.Default);
                }
                showMsg("保存成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错了" + ex.Message);
            }
        }

        /// <summary>
        /// Removes the listed symbols and turns line breaks into "。". It then collapses whitespace
        /// runs to one space and "。" runs to one, e.g. "a\r\n\r\nb" becomes "a。。b" and then "a。b".
        /// CRLF pairs are replaced before the whitespace step, so they become "。" rather than
        /// spaces.
        /// </summary>
        private void BeautifyBtn_Click(object sender, RoutedEventArgs e)
        {
            string str = GetText(richTextBox);
            var strArr = new string[] { "@", "#", "$", "^", "&", "~", "*", "'", "\"" };

            foreach (var symbol in strArr)
            {
                str = str.Replace(symbol, "");
            }

            str = str.Replace("\r\n", "。");
            str = System.Text.RegularExpressions.Regex.Replace(str, @"\s+", " ");
            str = System.Text.RegularExpressions.Regex.Replace(str, @"[。]+", "。");
            SetText(str);
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            richTextBox.Document.Blocks.Clear();
        }

        /// <summary>
        /// Tone markers are plain text for the synthesis step to handle.
        /// </summary>
        private void BtnTone1_Click(object sender, RoutedEventArgs e)
        {
            Insert("[经典提示音]");
        }

        private void BtnTone2_Click(object sender, RoutedEventArgs e)
        {
            Insert("[机场提示音]");
        }
        #endregion

        #region 选择背景音乐
        /// <summary>
        /// A null bgName from the dialog means no background: isWbjy is set and the background
        /// sliders are disabled. Otherwise the paths are kept and labelled as in fillData. Either
        /// way the last synthesis is invalidated.
        /// </summary>
        private void bgBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new ChooseBgMusicWindow(null);
                if (win.ShowDialog() == true)
                {
                    if (win.bgMusic.bgName == null)
                    {
                        this.isWbjy = true;
                        this.bgMusic_ = null;
                        bgBtn.Content = "无背景音乐";
                        this.BgParameterPanel.IsEnabled = false;
                    }
                    else
                    {
                        this.isWbjy = false;
                        this.bgMusic_ = win.bgMusic.bgName;
                        string[] bgMusicArr = bgMusic_.Split(new string[] { "@&@" }, StringSplitOptions.RemoveEmptyEntries);
                        FileInfo file = new FileInfo(bgMusicArr[0]);
                        bgBtn.Content = file.Name;
                        if (bgMusicArr.Length > 1)
                        {
                            bgBtn.Content += string.Format("等{0}首背景音乐", bgMusicArr.Length);
                        }
                        this.BgParameterPanel.IsEnabled = true;
                    }
                    isTransformed = false;
                }
            }
            catch { }
        }

        #endregion
        /// <summary>
        /// Scheduling needs a current synthesis. If there is none, synthesis runs first and this
        /// click is resumed through _afterTransformed = 2; otherwise the GUID copy from the last
        /// run is handed to AddTimerWindow.
        /// </summary>
        private void play2Btn_Click(object sender, RoutedEventArgs e)
        {
            if (!this.isTransformed)
            {
                this._afterTransformed = 2;
                this.transformBtn_Click(sender, e);
                if (transformBtn.IsEnabled)//未开始合成
                    this._afterTransformed = 0;
                return;
            }
            var win = new AddTimerWindow(this.workId_, null, false, null);
            if (win.ShowDialog() == true)
            {
                this.showMsg("添加任务成功");
            }
        }

        /// <summary>
        /// Toggles playback exactly as a click on the play button would.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            playBtn_Click(null, null);
        }

        /// <summary>
        /// Exports out.wav only when it matches the current inputs. A name ending in ".wav"
        /// (case-sensitive) gets a plain copy; any other name gets MP3 at ABR 128 through LAME, or
        /// through ffmpeg on older systems.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.isTransformed)
                    return;
                string dir = System.Environment.CurrentDirectory;
                string toConvertFile = Path.Combine(Config.commonApplicationData, "out.wav");
                string fileName = FileDialogUtil.SelectSaveFile("", "mp3文件|*.mp3|wav文件|*.wav");
                System.Environment.CurrentDirectory = dir;
                if (string.IsNullOrEmpty(fileName))
                {
                    return;
                }
                if (fileName.EndsWith(".wav"))
                {
                    File.Copy(toConvertFile, fileName, true);
                }
                else
                {
                    if (System.Environment.OSVersion.Version.Major >= 6)
                    {
                        using (NAudio.Wave.WaveFileReader reader = new NAudio.Wave.WaveFileReader(toConvertFile))
                        {
                            using (NAudio.Lame.LameMP3FileWriter writer = new NAudio.Lame.LameMP3FileWriter(fileName, reader.WaveFormat, NAudio.Lame.LAMEPreset.ABR_128))
                            {
                                reader.CopyTo(writer);
                            }
                        }
                    }
                    else
                    {
                        //否则直接使用ffmpeg
                        elteNia.util.FFmpegUtil.Convert(toConvertFile, fileName, 16000, 16, 1, true);
                    }
                }
                System.Windows.MessageBox.Show("导出完成");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {

                isRepeatPlay = true;
                showMsg("循环播放已开启");
            }
            catch { }
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                isRepeatPlay = false;
                showMsg("循环播放已关闭");
            }
            catch { }
        }

        private void listBtn_Click(object sender, RoutedEventArgs e)
        {
            TimerListWindow window = new TimerListWindow();
            window.ShowDialog();
        }

        private void AllBg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invalidates the last synthesis even if the cast fails, because background
                // looping changes the mixed output.
                if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
                {
                    isNTimes = true;
                }
                else
                {
                    isNTimes = false;
                }
            }
            catch
            {

            }
            this.isTransformed = false;
        }

        /// <summary>
        /// Inserts each chosen file path as a "[path]" marker followed by a line break. The
        /// extension case is normalized, e.g. ...\Song.MP3 becomes ...\Song.mp3.
        /// </summary>
        private void BtnTone3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Multiselect = true;
                dlg.Title = "file";
                dlg.Filter = "文件(*.mp3)|*.mp3;";
                if (dlg.ShowDialog().Value)
                {
                    var filenames = dlg.FileNames;//获取选择的文件列表
                    foreach (var filename in filenames)
                    {
                        var resultFileName = filename;
                        if (resultFileName.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase))
                        {
                            resultFileName = resultFileName.Substring(0, resultFileName.Length - 4) + ".mp3";
                        }
                        if (resultFileName.EndsWith(".wav", StringComparison.CurrentCultureIgnoreCase))
                        {
                            resultFileName = resultFileName.Substring(0, resultFileName.Length - 4) + ".wav";
                        }
                        if (filenames != null && filenames.Length != 0)
                        {
                            Insert("[" + resultFileName + "]");
                            Insert("\r");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Volume values above 100 are applied by the post-synthesis boost in doDub; above 150 a
        /// distortion warning is shown, otherwise the status line is reset.
        /// </summary>
        private void FyrYinliangSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (null != fyrYinliang)
            {
                int value = (int)e.NewValue;
                this.fyrYinliang.Content = "" + value;
                if (value > 150)
                {
                    this.showMsg("音量过大可能造成声音失真");
                }
                else
                {
                    this.showMsg("...");
                }
            }
            this.isTransformed = false;
        }

        /// <summary>
        /// Annotates each Chinese character in the selection with its first listed pinyin in lower
        /// case, e.g. 中 becomes 中[=zhong1] if its first reading is ZHONG1. Characters the converter
        /// rejects throw and are kept unchanged.
        /// </summary>
        private void phonemeBtn_Click(object sender, RoutedEventArgs e)
        {
            string str = richTextBox.Selection.Text;
            string result = string.Empty;
            foreach (char character in str)
            {
                try
                {
                    var chineseChar = new Microsoft.International.Converters.PinYinConverter.ChineseChar(character);
                    if (chineseChar.Pinyins.Count > 0 && chineseChar.Pinyins[0].Length > 0)
                    {
                        string pinyin = chineseChar.Pinyins[0].ToString().ToLower();
                        result = result + character.ToString() + "[=" + pinyin + "]";
                    }
                }
                catch (Exception) //非汉字时抛出异常，原样保留该字符
                {
                    result += character.ToString();
                }
            }
            richTextBox.Selection.Text = result;

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles dialogue format. Plain text is split at the listed punctuation and spaces into
        /// lines that alternate female and male markers, starting with female, e.g. "你好，再见" becomes
        /// "[女:]你好\n[男:]再见\n". Text that already has markers is turned back into sentences joined
        /// by "。".
        /// </summary>
        private void HudongBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string resultStr = string.Empty;
                string str = GetText(richTextBox);
                //判断是否已是男/女互动配音格式，是则还原
                Regex regex = new Regex(@"\[女:\]|\[男:\]", RegexOptions.IgnoreCase);
                if (regex.IsMatch(str))
                {
                    resultStr = regex.Replace(str, "。");
                    resultStr = resultStr.Replace("" + "\n" + "。", "。");
                    if (resultStr.StartsWith("。"))
                    {
                        resultStr = resultStr.Substring(1);
                    }
                }
                else
                {
                    char[] separators = new char[] { ',', '?', ';', '!', '，', '。', '？', '！', '；', ' ' };//， 。 ？ ！等
                    string[] strs = str.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    int i = 0;
                    foreach (string s in strs)
                    {
                        // Only pieces that are exactly a line break are skipped, so they do not
                        // take a speaker turn.
                        if ("\r\n".Equals(s) || "\n".Equals(s))
                        {
                            continue;
                        }
                        string s1 = "[男:]";
                        if (i % 2 == 0)
                        {
                            s1 = "[女:]";
                        }
                        resultStr += s1 + s + "\n";
                        i++;
                    }
                }
                SetText(resultStr);
            }
            catch { }
        }

        /// <summary>
        /// Remote input requires registration. After RemoteWindow closes, the service is restarted
        /// or stopped according to the websocketStart setting it may have changed.
        /// </summary>
        private void PhoneBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!Properties.Settings.Default.isRegistered)
            {
                msgLabel.Content = "需注册后才能开启手机远程输入";
                return;
            }
            RemoteWindow window = new RemoteWindow(1);
            window.ShowDialog();
            if (Properties.Settings.Default.websocketStart)
            {
                stopRemoteInput();
                StartRemoteInput();
                msgLabel.Content = "手机远程输入已开启";
                return;
            }
            stopRemoteInput();
            msgLabel.Content = "手机远程输入已关闭";
        }

        #region 手机远程

        /// <summary>
        /// 启动
        /// </summary>
        /// <param name="token"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        [DllImport("Dll1.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        extern static IntPtr start(string token, string uid);
        /// <summary>
        /// 结束
        /// </summary>
        /// <returns></returns>
        [DllImport("Dll1.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        extern static IntPtr stop();


        /// <summary>
        /// 设置回调函数
        /// </summary>
        /// <param name="callback"></param>
        [DllImport("Dll1.dll")]
        static extern void SetCallback(CSCallback callback);

        /// <summary>
        /// Signature of the native callback: a Base64 string plus a tick value that is not used
        /// here.
        /// </summary>
        public delegate void CSCallback(string str, int tick);
        private CSCallback callback1;
        private WebSocketServer webSocketServer;//WebsocketServer服务
        /// <summary>
        /// Set by StopPlay and cleared by StartPlay; the loop handlers check it so that a
        /// deliberate stop does not restart playback.
        /// </summary>
        private bool isHandStop = false;
        /// <summary>
        /// 回调函数
        /// </summary>
        void CSCallbackFunction(string str, int tick)
        {

            try
            {
                if (string.IsNullOrWhiteSpace(str))
                    return;
                // Native input arrives as Base64-encoded UTF-8. The decoded text goes through
                // showMsg, so it can also be a "PlayText:" or "StopPlay" command; malformed input
                // is ignored.
                byte[] bs = System.Convert.FromBase64String(str);
                String decodedString = System.Text.Encoding.UTF8.GetString(bs);
                showMsg(decodedString);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        private DispatcherTimer timer;

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Text from a confirmed CaptureImageWindow is appended to the end of the document.
        /// </summary>
        private void captureBtn_Click(object sender, RoutedEventArgs e)
        {
            var win = new CaptureImageWindow();
            if (win.ShowDialog() == true)
            {
                richTextBox.AppendText(win.result);
            }
        }
    }
}
