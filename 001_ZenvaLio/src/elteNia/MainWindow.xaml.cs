/*
 * Runs the main window of a speech broadcast tool. It loads six feature pages into frames and
 * switches between them with radio buttons, prepares the per-machine data folders and SQLite
 * database, checks registration and the latest version, and watches USB plug events. Window_Loaded
 * runs the setup steps in a fixed order and pushes network work onto background delegates, whose
 * results return to the UI thread through the Dispatcher. Registration state lives in the
 * application settings and in App.isCanOffLine, both written by Verification and by the USB
 * removal branch, and each change is announced by sending 1 on the "USBDogInsertOrOut" token.
 */
using Aliyun.OSS.Samples;
using ZenvaLio.Quartz;
using NAudio.Wave;
using Newtonsoft.Json;
using sing_broadcast;
using SoftKey;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using elteNia.api;
using elteNia.log;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;

namespace elteNia {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 检测 WM_DEVICECHANGE消息 USB设备插拔
        /// </summary>
        public const int WM_DEVICECHANGE = 0x219;
        /// <summary>
        /// 设备插入
        /// </summary>
        public const int DBT_DEVICEARRIVAL = 0x8000;
        /// <summary>
        /// 设备拔下
        /// </summary>
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        ///向操作系统注册，以便当操作系统在NT下运行时，转发USB事件到这个窗口中；
        ///否则，只有在系统服务程序中才有转发的消息。
        /// </summary>
        private void RegisterDeviceNotification()
        {
            // The window handle only exists once the HwndSource has been created, which is why
            // this is called from OnSourceInitialized and not from the constructor.
            WindowInteropHelper wih = new WindowInteropHelper(this);
            IntPtr pWnd = wih.Handle;
            Win32.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Win32.DEV_BROADCAST_DEVICEINTERFACE();

            //填充USB  
            int size = Marshal.SizeOf(devBroadcastDeviceInterface);
            // dbcc_size must hold the marshalled size of the struct so the system knows how much
            // of the filter block to read.
            devBroadcastDeviceInterface.dbcc_size = size;
            devBroadcastDeviceInterface.dbcc_devicetype = 5;//DBT_DEVTYP_DEVICEINTERFACE
            devBroadcastDeviceInterface.dbcc_reserved = 0;
            // Limits notifications to devices that expose the USB device interface class, so other
            // device classes never reach the hook.
            devBroadcastDeviceInterface.dbcc_classguid = Win32.GUID_DEVINTERFACE_USB_DEVICE;
            devBroadcastDeviceInterface.dbcc_name = 0;
            //申请内存空间  
            IntPtr ptr = Marshal.AllocHGlobal(size);
            // The filter is copied into unmanaged memory because RegisterDeviceNotification takes
            // a raw pointer to the filter block, not a managed object.
            Marshal.StructureToPtr(devBroadcastDeviceInterface, ptr, true);
            // Flags value 0 names a window handle as the recipient, so notifications arrive as
            // WM_DEVICECHANGE messages on this window.
            IntPtr hr = Win32.RegisterDeviceNotification(pWnd, ptr, 0);
            // A zero handle means registration failed; the Win32 error code is shown as a number
            // and the window keeps running without plug notifications.
            if (hr == IntPtr.Zero)
            {
                MessageBox.Show(Win32.GetLastError().ToString());
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Hooking here gives DeveiceChanged every message sent to this window's Win32 handle;
            // if the window has no HwndSource, nothing is hooked or registered.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(DeveiceChanged);
                RegisterDeviceNotification();
            }
        }

        /// <summary>
        /// Reacts only to WM_DEVICECHANGE, using wParam to tell arrival from removal and lParam as
        /// a pointer to the broadcast structure. It always returns zero and never sets handled, so
        /// WPF and default processing still see every message. Any exception is shown in a message
        /// box instead of escaping into the message loop.
        /// </summary>
        private IntPtr DeveiceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_DEVICECHANGE)
                {
                    var wmBroadcastHdr = (int)wParam;
                    switch (wmBroadcastHdr)
                    {
                        case DBT_DEVICEARRIVAL:

                            // Offset 4 is the device type field that follows the size field in the
                            // common DEV_BROADCAST_HDR header, so it can be read before knowing
                            // which structure lParam points to.
                            int devType = Marshal.ReadInt32(lParam, 4);

                            if (devType == 5)//DBT_DEVTYP_DEVICEINTERFACE
                            {
                                // The cast to the interface structure is made only after the type
                                // check has confirmed an interface notification.
                                Win32.DEV_BROADCAST_DEVICEINTERFACE1 volume = (Win32.DEV_BROADCAST_DEVICEINTERFACE1)Marshal.PtrToStructure(lParam, typeof(Win32.DEV_BROADCAST_DEVICEINTERFACE1));
                                string drive = "";
                                for (int i = 0; i < volume.dbcc_name.GetUpperBound(0); i++)
                                {
                                    drive += volume.dbcc_name[i].ToString();
                                }
                                // Every USB interface arrival triggers a full check, so plugging
                                // the key back in restores the offline permission and registration
                                // state without a restart.
                                DeviceInserted();
                            }
                            break;
                        case DBT_DEVICEREMOVECOMPLETE://USB拔出
                            // The device path is rebuilt from the notification's name characters
                            // so that it can be matched by substring.
                            string info = new string(((Win32.DEV_BROADCAST_DEVICEINTERFACE1)Marshal.PtrToStructure(lParam, typeof(Win32.DEV_BROADCAST_DEVICEINTERFACE1))).dbcc_name);
                            // Both substrings must appear; removals of any other USB device are
                            // ignored.
                            if (info.Contains("VID_3689") && info.Contains("{4d1e55b2-f16f-11cf-88cb-001111000030}"))
                            {
                                //USBHID设备的GUID是{4d1e55b2-f16f-11cf-88cb-001111000030}  
                                //执行USB拔出之后操作命令
                                System.Windows.MessageBox.Show(" 加密锁被拨出。");

                                // Clearing this flag is the counterpart of Verification setting it
                                // when a key serial is read.
                                App.isCanOffLine = false;

                                // Insertion and removal send the same value 1 on this token, so
                                // listeners must read App.isCanOffLine to learn which one
                                // happened.
                                Messenger.Default.Send(1, "USBDogInsertOrOut");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("DeveiceChanged:" + ex.Message);
            }

            return IntPtr.Zero;
        }

        private void DeviceInserted()
        {
            Verification();
        }

        public MainWindow()
        {
            InitializeComponent();
            // ShowVersion later parses this title, so its text must keep the "...V" prefix
            // followed by the version number.
            this.Title = App.GetTitle();
            if (App.isDrameTixg())
            {
                appName.Text = "语音播报系统";
            }
        }

        /// <summary>
        /// Applies a gain in decibels to a stereo WAV file sample by sample and writes a new file
        /// in the same format. The factor is 10^(db/20): db = 6 gives about 1.995, so a sample of
        /// 0.6 becomes 1.197 and is clamped to 1, while db = -6 gives about 0.501 and halves the
        /// amplitude. ReadNextSampleFrame returns null at the end of the file, which ends the loop.
        /// </summary>
        public static void IncreaseVolume(string inputPath, string outputPath, double db)
        {
            //变化系数（增益对应的线性系数）
            var volRate = Math.Pow(10, (db / 20.0));

            using (WaveFileReader reader = new WaveFileReader(inputPath))
            {
                //放大器对象（也是PCM数据不饱和处理的对象）
                VolumeWaveProvider16 vwp = new VolumeWaveProvider16(reader);
                using (WaveFileWriter writer = new WaveFileWriter(outputPath, reader.WaveFormat))
                {
                    while (true)
                    {
                        var samples = reader.ReadNextSampleFrame();
                        if (samples == null)
                        {
                            break;
                        }
                        //读取1帧，这里只能是两声道立体声，因为采样器只返回左右声道数组。双声道，无压缩的wav文件才能使用本程序。
                        writer.WriteSample(Math.Max(-1f, Math.Min(1f, samples[0] * (float)volRate)));
                        // Each frame is expected to hold the left and right values at indexes 0
                        // and 1, and each one is clamped to the range -1 to 1 before it is
                        // written.
                        writer.WriteSample(Math.Max(-1f, Math.Min(1f, samples[1] * (float)volRate)));

                    }
                }
            }
        }

        /// <summary>
        /// 获取当前版本
        /// </summary>
        private void ShowVersion()
        {
            try
            {
                // Removes either title prefix to leave only the version text; a title ending
                // "语音播报系统V2.1" yields "2.1", which is then compared as a plain string with the
                // server's version.
                var myVersion = this.Title.Replace("唱语语音播报系统V", "").Replace("语音播报系统V", "");

                // The request runs on a thread-pool thread so a slow network call does not block
                // the window; results are posted back through the Dispatcher because MsgTBlock
                // belongs to the UI thread.
                new Action(() => {

                    bool isForeign = false;
                    // A non-blank ApplicationServerUrl in the app config switches ApiUtil.get to
                    // its foreign mode.
                    if (!string.IsNullOrWhiteSpace(App.GetAppConfig().ApplicationServerUrl)) {
                        isForeign = true;
                    }
                    string url = "/sysOther/getSoftVersion";
                    Dictionary<string, string> paramas = new Dictionary<string, string>();
                    paramas.Add("soft", "ZenvaLio");

                    var json = ApiUtil.get(url, paramas, isForeign);

                    // A null result from deserialization is reported as a network failure, and the
                    // check stops there.
                    SysVersion version = JsonConvert.DeserializeObject<SysVersion>(json);

                    if (version == null) {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MsgTBlock.Text = "软件获取最新版本信息失败，请检查网络连接";
                        }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
                        return;
                    }

                    // Versions are compared with exact string equality, so "2.1" and "2.10" count
                    // as different.
                    if (myVersion.Equals(version.version))
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MsgTBlock.Text = "软件当前版本" + myVersion + "，最新版本" + myVersion + "，已经是最新版";
                        }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MsgTBlock.Text = "软件当前版本" + myVersion + "，最新版本" + version.version + "，点击下载安装最新版";
                            // The download link is stored in DataContext, where
                            // MsgTBlock_MouseLeftButtonDown picks it up when the message is
                            // clicked.
                            MsgTBlock.DataContext = version.url;
                        }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
                    }

                }).BeginInvoke(null, null);
            }
            catch
            {
            }
        }

        private void registerBtn_Click(object sender, RoutedEventArgs e)
        {
            windows.RegisterWindow rw = new windows.RegisterWindow();
            rw.Owner = this;
            // ShowDialog blocks until the register window closes, so the settings read below
            // already reflect whatever that window saved.
            rw.ShowDialog();
            if (elteNia.Properties.Settings.Default.isRegistered)
            {
                reTB.Text = "已注册（" + elteNia.Properties.Settings.Default.Version + "）";
            }
            else
            {
                reTB.Text = "注册";
            }
        }

        /// <summary>
        /// 初始化XP系统上面的插件
        /// </summary>
        private void SetUpPlug()
        {
            // A major version below 6 means a system older than Windows Vista; on those systems
            // the download and the DLL swap run in the background and report progress through
            // showMsg.
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                //XP系统
                new Action(() => {
                    // The download comes first and the DLL rename second; both swallow their own
                    // errors, so the final message is always shown.
                    DownLoadFFmpeg();
                    MoveDLL();
                    showMsg("XP系统初始化完成");

                }).BeginInvoke(null, null);
             }
        }

        /// <summary>
        /// XP系统上面的插件
        /// </summary>
        private void DownLoadFFmpeg()
        {
            try
            {
                showMsg("XP系统加载额外组件...");

                string currentPath = System.Environment.CurrentDirectory;
                string oss_url = "https://files.example/%E8%BD%AF%E4%BB%B6/bin.zip";

                string binFile = currentPath + "/bin/bin.zip";

                // The zip is kept in bin after extraction, so its presence marks the components as
                // installed and later starts skip the download.
                if (!File.Exists(binFile))
                {
                    // Extraction happens only when HttpDownload reports success.
                    if (OperateHttpWeb.HttpDownload(oss_url, binFile))
                    {
                        ZipHelper zipHelper = new ZipHelper();
                        zipHelper.UnZip(binFile, currentPath + "/bin/");
                    }
                }

                showMsg("加载组件完成");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// XP系统上面的插件
        /// </summary>
        private void MoveDLL()
        {
            try
            {
                // When a msc.dlll file is present it takes the place of msc.dll, and the old file
                // is kept as msc.dllold.
                if (File.Exists(System.Environment.CurrentDirectory + "/msc.dlll"))
                {
                    // The existing msc.dll is moved aside first because File.Move throws when the
                    // target exists; any exception here is swallowed.
                    File.Move("msc.dll", "msc.dllold");
                    File.Move("msc.dlll", "msc.dll");
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Verification()
        {
            // Decides registration in two stages: a serial read from the USB key, if there is one,
            // becomes the stored register code, and then any stored code is checked online on a
            // background thread. It runs at startup and on every USB arrival.
            try
            {
                string serialNumber = YTSoftKeyUtil.GetResiterCodeFromTY();
                // A non-blank serial means the key is plugged in, which allows offline use and
                // overwrites any previously saved code with the trimmed serial.
                if (!string.IsNullOrWhiteSpace(serialNumber))
                {
                    App.isCanOffLine = true;
                    //插入
                    elteNia.Properties.Settings.Default.RegisterCode = serialNumber.Trim();
                    elteNia.Properties.Settings.Default.Save();

                    Messenger.Default.Send(1, "USBDogInsertOrOut");
                }

                // Without a stored code, the product falls back to the standard edition and
                // unregistered, with no network call.
                if (!string.IsNullOrEmpty(elteNia.Properties.Settings.Default.RegisterCode))
                {
                    new Action(() => {
                        // The server reply is treated as text. If it contains "success", the
                        // product counts as registered, and if it also contains "高级版", that
                        // edition is chosen. A reply without "success" resets Version to 标准版.
                        string result = OperateHttpWeb.Verification();

                        if (result.IndexOf("success") > -1)
                        {
                            string version = "标准版";
                            if (result.IndexOf("高级版") > -1)
                            {
                                version = "高级版";
                            }

                            // The label is updated through the Dispatcher because this code runs
                            // off the UI thread.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                reTB.Text = "已注册(" + version + ")";
                            }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);

                            elteNia.Properties.Settings.Default.Version = version;
                            elteNia.Properties.Settings.Default.isRegistered = true;
                        }
                        else
                        {
                            elteNia.Properties.Settings.Default.Version = "标准版";
                            elteNia.Properties.Settings.Default.isRegistered = false;
                        }

                        // Save persists the Version and isRegistered values set by either branch
                        // above.
                        elteNia.Properties.Settings.Default.Save();
                        //获取子级版本
                        int start = result.IndexOf("{");

                        // Everything from the first "{" onward is parsed as JSON into Vip;
                        // subVersion is assigned to the in-memory settings after the Save above.
                        if (start > -1)
                        {
                            elteNia.model.Vip vip = JsonConvert.DeserializeObject<elteNia.model.Vip>(result.Substring(start));
                            elteNia.Properties.Settings.Default.subVersion = vip.subVersion;
                        }


                        var data = JsonConvert.SerializeObject(result);
                        // The raw reply is serialized as a JSON string and sent as a login record.
                        AlibabaLog.PutData(AlibabaLog.Login, data, "s2t");
                    }).BeginInvoke(null, null);
                }
                else
                {
                    elteNia.Properties.Settings.Default.Version = "标准版";
                    elteNia.Properties.Settings.Default.isRegistered = false;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown before the background delegate starts are shown here;
                // exceptions inside that delegate do not reach this catch.
                MessageBox.Show("Verification:" + ex.Message);
            }
        }

        private void showMsg(string msg)
        {
            // Can be called from background threads because the text is set through the Dispatcher
            // at SystemIdle priority, after other pending UI work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MsgTBlock.Text = msg;
            }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
        }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        private void InitDb()
        {
            try
            {
                // Opens the database that InitData copies into place, so it depends on InitData
                // having run first.
                SqLiteHelper sqlite = new SqLiteHelper(Path.Combine(Config.commonApplicationData, "db\\mydb.db"));
                // Each table is described by parallel arrays of column names and SQLite types,
                // which must stay the same length and in matching order.
                sqlite.CreateTable("cache_table",
                     new String[] { "id", "voice_name", "speed", "volume", "pitch", "rdn", "ptext" },
                     new String[] { "TEXT", "TEXT", "INTEGER", "INTEGER", "INTEGER", "INTEGER", "TEXT" });

                //作品
                sqlite.CreateTable("works",
                    new String[] { "id", "voice_name", "speed", "volume", "pitch", "rdn", "ptext", "bg_music", "type", "create_time", "status", "title", "detail", "oss_key", "bg_volume1", "bg_volume2" },
                    new String[] { "TEXT", "TEXT", "INTEGER", "INTEGER", "INTEGER", "INTEGER", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "INTEGER", "INTEGER" });

                //日程任务
                sqlite.CreateTable("day_task",
                    new String[] { "id", "day", "start", "end", "title", "location", "status", "detail" },
                    new String[] { "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT" });

                String[] resultColumns = new String[] { "id" };
                String[] whereColumns = new String[] { "voice_name" };
                String[] equalitySigns = new String[] { "=" };
                // The value carries its own single quotes as part of the string passed to
                // ReadTable.
                String[] values = new String[] { "'base_xiaoyan'" };

                var reader = sqlite.ReadTable("cache_table", resultColumns, whereColumns, equalitySigns, values);
                // Matching rows are only written to the console; any error is swallowed so that
                // startup continues.
                while (reader.Read())
                {
                    Console.WriteLine(reader.GetString(reader.GetOrdinal("id")));
                    Console.WriteLine(reader.GetString(reader.GetOrdinal("voice_name")));
                    Console.WriteLine(reader.GetInt32(reader.GetOrdinal("speed")));
                    Console.WriteLine(reader.GetInt32(reader.GetOrdinal("volume")));
                    Console.WriteLine(reader.GetInt32(reader.GetOrdinal("pitch")));
                    Console.WriteLine(reader.GetInt32(reader.GetOrdinal("rdn")));
                    Console.WriteLine(reader.GetString(reader.GetOrdinal("ptext")));
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void MsgTBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marks the click handled, then opens the link only when it parses as an absolute
                // http or https URI, so no other text in DataContext is ever started as a process.
                // Any exception, such as when no link was stored, is swallowed.
                e.Handled = true;
                string url = MsgTBlock.DataContext.ToString();
                Uri uri;
                if (!string.IsNullOrWhiteSpace(url)
                    && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(uri.AbsoluteUri);
                }
            }
            catch
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: pages load first, then the data folders and database are copied
            // before InitDb opens the database, and the network checks start last. Each step
            // catches its own errors, so one failure does not stop the others.
            ShowFrame();

            InitData();
            SetUpPlug();//XP插件
            Verification();
            InitDb();
            ShowVersion();//检查更新

            // Lets other pages switch tabs by sending an int on the "openPage" token.
            Messenger.Default.Register<int>(1, openPage, "openPage");
        }

        private void ShowFrame()
        {
            try
            {
                // All six pages are loaded at startup and kept alive; the tab handlers only change
                // which frame is visible, so each page keeps its state when the user switches.
                MyFrame.Source = new Uri("/ZenvaLio;component/pages/DubPage.xaml", UriKind.RelativeOrAbsolute);
                MyFrame2.Source = new Uri("/ZenvaLio;component/pages/TimerListPage.xaml", UriKind.RelativeOrAbsolute);
                MyFrame3.Source = new Uri("/ZenvaLio;component/pages/SetPage.xaml", UriKind.RelativeOrAbsolute);
                MyFrame4.Source = new Uri("/ZenvaLio;component/pages/HelpPage.xaml", UriKind.RelativeOrAbsolute);
                MyFrame5.Source = new Uri("/ZenvaLio;component/pages/ChimePage.xaml", UriKind.RelativeOrAbsolute);
                MyFrame6.Source = new Uri("/ZenvaLio;component/pages/MusicPage.xaml", UriKind.RelativeOrAbsolute);//背景音乐
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 打开语音播报页面
        /// </summary>
        /// <param name="pageIndex"></param>
        void openPage(int pageIndex)
        {
            try
            {
                // Only index 0 is handled, by selecting the broadcast tab; other indexes do
                // nothing.
                if (pageIndex == 0)
                {
                    jsbbRBtn.IsChecked = true;
                }
            }
            catch
            {
            }
        }

        private void InitData()
        {
            // Builds the folder tree under Config.commonApplicationData and seeds it from the
            // copies shipped next to the program: background music subfolders, txt files, the
            // timer task list and the database.
            try
            {
                //创建音频目录
                CommonTools.CreateDir(Config.commonApplicationData);
                CommonTools.CreateDir(Path.Combine(Config.commonApplicationData, "temp"));
                string bgDir = Path.Combine(Config.commonApplicationData, "bg");

                //创建音乐文件目录
                CommonTools.CreateDir(bgDir);

                CommonTools.CopyChildDir("bg", bgDir);

                string txtDir = Path.Combine(Config.commonApplicationData, "txt");
                //创建txt目录
                CommonTools.CreateDir(txtDir);
                CommonTools.CopyDirFiles("txt", txtDir, "*.txt");

                //创建其它目录
                CommonTools.CreateDir(Path.Combine(Config.commonApplicationData, "other"));

                CommonTools.CreateDir(Path.Combine(Config.commonApplicationData, "timer"));


                //定时任务
                CommonTools.CreateDir(Path.Combine(Config.commonApplicationData, "chime"));

                string timerFile = Path.Combine(Config.commonApplicationData, "timer\\task.txt");
                // Existing user files are never overwritten; task.txt is copied only when the user
                // copy is missing and a bundled one exists.
                if (!File.Exists(timerFile))
                {
                    if (File.Exists("timer\\task.txt"))
                    {
                        File.Copy("timer\\task.txt", timerFile);
                    }
                }

                //创建db目录
                CommonTools.CreateDir(Path.Combine(Config.commonApplicationData, "db"));


                string dbFile = Path.Combine(Config.commonApplicationData, "db\\mydb.db");
                // The database is copied only on first run, so later runs keep the user's data; if
                // this copy throws, the music fetch below is not started.
                if (!File.Exists(dbFile))
                {
                    File.Copy("db\\mydb.db", dbFile);
                }
                //异步
                new Action(() =>
                {
                    // Fetching missing music is network work, so it runs on a background delegate.
                    GetBbMusic();
                }).BeginInvoke(null, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取播报配乐
        /// </summary>
        private void GetBbMusic()
        {
            try
            {
                // Only empty subfolders of bg are filled; a folder holding any file at all is left
                // alone.
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(Config.commonApplicationData, "bg"));

                //遍历文件夹
                foreach (DirectoryInfo d in dir.GetDirectories())
                {
                    FileInfo[] files = d.GetFiles();
                    if (files == null || files.Length < 1)
                    {
                        GetBbMusic(d.Name);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reads App.bg as a table with three columns per row, so Length / 3 is the row count: a
        /// 4-row table has Length 12 and gives 4 iterations. Column 1 holds the folder name and
        /// column 0 the file name without ".mp3".
        /// </summary>
        private void GetBbMusic(string name)
        {
            //取出播报背景音乐

            for (int i = 0; i < App.bg.Length / 3; i++)
            {
                var bgName = App.bg[i, 1];


                if (name.Equals(bgName))
                {
                    var musicFile = App.bg[i, 0] + ".mp3";

                    string addr1 = Path.Combine("bg", name + "\\" + musicFile);

                    string addr = Path.Combine(Config.commonApplicationData, "bg\\" + name + "\\" + musicFile);

                    // addr1 is the copy bundled beside the program and addr is the user copy; the
                    // file is downloaded from the bucket into the user folder only when the
                    // bundled copy is absent.
                    if (!File.Exists(addr1))
                    {
                        GetObjectSample.GetObject(Config.drarovioBucketName, "music/" + name + "/" + musicFile, addr);
                    }
                }
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            //语音播报
            try
            {
                // Each tab handler makes its own frame Visible and the other five Hidden, so
                // adding a tab means adding a frame line here and a Hidden line in every other
                // handler.
                MyFrame.Visibility = System.Windows.Visibility.Visible;
                MyFrame2.Visibility = System.Windows.Visibility.Hidden;
                MyFrame3.Visibility = System.Windows.Visibility.Hidden;
                MyFrame4.Visibility = System.Windows.Visibility.Hidden;
                MyFrame5.Visibility = System.Windows.Visibility.Hidden;
                MyFrame6.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }

        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            //定时任务
            try
            {
                MyFrame.Visibility = System.Windows.Visibility.Hidden;
                MyFrame2.Visibility = System.Windows.Visibility.Visible;
                MyFrame3.Visibility = System.Windows.Visibility.Hidden;
                MyFrame4.Visibility = System.Windows.Visibility.Hidden;
                MyFrame5.Visibility = System.Windows.Visibility.Hidden;
                MyFrame6.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Listeners get the closing notice before the scheduled jobs are stopped; this runs
            // only after Window_Closing has let the close proceed.
            Messenger.Default.Send(1, "MainWindowClosed");
            //关闭窗口
            QuartzHelper.Instance.StopJobs();
        }

        private void RadioButton_Checked_2(object sender, RoutedEventArgs e)
        {
            //设置
            try
            {
                MyFrame.Visibility = System.Windows.Visibility.Hidden;
                MyFrame2.Visibility = System.Windows.Visibility.Hidden;
                MyFrame3.Visibility = System.Windows.Visibility.Visible;
                MyFrame4.Visibility = System.Windows.Visibility.Hidden;
                MyFrame5.Visibility = System.Windows.Visibility.Hidden;
                MyFrame6.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Only logs the event arguments; the window state itself is not read.
            Console.WriteLine(e.ToString());
        }

        private void videoBtn_Checked(object sender, RoutedEventArgs e)
        {
            //帮助
            try
            {
                MyFrame.Visibility = System.Windows.Visibility.Hidden;
                MyFrame2.Visibility = System.Windows.Visibility.Hidden;
                MyFrame3.Visibility = System.Windows.Visibility.Hidden;
                MyFrame4.Visibility = System.Windows.Visibility.Visible;
                MyFrame5.Visibility = System.Windows.Visibility.Hidden;
                MyFrame6.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }

        private void RadioButton_Checked_3(object sender, RoutedEventArgs e)
        {
            //钟声
            try
            {
                MyFrame.Visibility = System.Windows.Visibility.Hidden;
                MyFrame2.Visibility = System.Windows.Visibility.Hidden;
                MyFrame3.Visibility = System.Windows.Visibility.Hidden;
                MyFrame4.Visibility = System.Windows.Visibility.Hidden;
                MyFrame5.Visibility = System.Windows.Visibility.Visible;
                MyFrame6.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }

        private void RadioButton_Checked_4(object sender, RoutedEventArgs e)
        {
            //背景音乐
            try
            {
                MyFrame.Visibility = System.Windows.Visibility.Hidden;
                MyFrame2.Visibility = System.Windows.Visibility.Hidden;
                MyFrame3.Visibility = System.Windows.Visibility.Hidden;
                MyFrame4.Visibility = System.Windows.Visibility.Hidden;
                MyFrame5.Visibility = System.Windows.Visibility.Hidden;
                MyFrame6.Visibility = System.Windows.Visibility.Visible;
            }
            catch
            {
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Answering Yes lets the window close; any other answer hides the app through App.hide
            // and cancels the close, so the program keeps running.
            MessageBoxResult result = MessageBox.Show("确定是退出吗？", "退出Or后台运行", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if(result != MessageBoxResult.Yes)
            {
                App.hide();

                e.Cancel = true;
            }
        }
    }
}
