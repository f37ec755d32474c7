/*
 * Starts a single-instance WPF tray application. OnStartup reads config.txt into a shared static
 * AppConfig, then uses a named EventWaitHandle to detect another running copy; if one exists, it
 * finds that copy's window by its exact title, restores it and exits at once. Otherwise the tray
 * icon is created from the resource "Taskbar", and the startup window is chosen from the saved
 * mode setting. The static hide and show methods find the main window by that same title, so
 * anything that changes title must happen before they are called. The class also holds fixed
 * lookup tables for voices and background music, an embedded background-music list loaded once and
 * cached, and a helper that queries a store link.
 */
using H.NotifyIcon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace elteNia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {

        #region 风格常量

        /// <summary>
        /// Values for the cmdShow argument of ShowWindowAsync. Several names share a value
        /// (SW_SHOWNORMAL and SW_NORMAL are both 1, and SW_FORCEMINIMIZE and SW_MAX are both 11),
        /// so they are aliases. This class passes only SW_HIDE, SW_SHOWNORMAL and
        /// SW_SHOWNOACTIVATE.
        /// </summary>
        public const int SW_HIDE = 0;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_NORMAL = 1;
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_SHOWMAXIMIZED = 3;
        public const int SW_MAXIMIZE = 3;
        public const int SW_SHOWNOACTIVATE = 4;
        public const int SW_SHOW = 5;
        public const int SW_MINIMIZE = 6;
        public const int SW_SHOWMINNOACTIVE = 7;
        public const int SW_SHOWNA = 8;
        public const int SW_RESTORE = 9;
        public const int SW_SHOWDEFAULT = 10;
        public const int SW_FORCEMINIMIZE = 11;
        public const int SW_MAX = 11;
        #endregion

        /// <summary>
        /// Null until OnStartup assigns it from the "Taskbar" resource, so it cannot be used before
        /// startup finishes.
        /// </summary>
        public static TaskbarIcon TaskbarIcon;

        /// <summary>
        /// Changed only by hide and show, and only when the window was found, so it does not track
        /// minimising or closing done any other way.
        /// </summary>
        public static bool IsVisible = true;

        /// <summary>
        /// 是否能离线
        /// </summary>
        public static bool isCanOffLine { get; set; } = false;
        //=======此处设置标题=======
        private static string title = "唱语语音播报系统V3.2.39";

        /// <summary>
        /// 播报价格类型
        /// </summary>
        public static string[,] fyr = new string[,] {
            { "my_xiaoyan","播报女1(推荐)" },
            { "my_xiaofeng","播报男2(推荐)" },
            { "ali_qiaowei","卖场广播女" },
            { "ali_yaqun","卖场广播男" },
            { "baidu_5","情感播报女3" },
            { "baidu_103","童声4" },
            { "baidu_106","情感男声5" },
            { "WebTTSWS_x2_nannan","楠楠6(推荐)" },
            { "my_yifeng","一峰男7" },
            { "WebTTSWS_x2_xiaoshi_cts","小师8" },
            { "my_xiaoguan","小关9" },
            { "my_xiaoyuan","小媛10" },
            { "my_xiaobin","小彬11(专题)" },
            { "my_xiaomeng","小梦12" },
            { "my_yuanye","原野13(热)" },
            { "my_xiaoxue","小雪14" },
            { "T_101022","全姐15" },
            { "T_3","促销男16(热)" },
            { "T_1003","抖音女17(热)" },
            { "T_4","温暖女18" },
            { "ali_Sijing","交互女19" },
            { "T_2","专题男20" },
            { "WebTTSWS_x3_xiaofang","芳芳女童21" },
            { "base_aisjiuxu","许久男22"},
            { "base_aisxping","小萍女23"},
            { "baidu_111","情感女24"},
            { "base_aisbabyxu","女童25"},
            { "base_aisjinger","小倩女26"},
            { "baidu_110","女童27"},
            { "speech_xiyaof","小妖28"},
            { "speech_gqlanf","小兰女29"},
            { "speech_jjingfp","晶晶女30"},
            { "speech_anonyf","小佚女31"},
            { "speech_yukaim_all","俞老师男32"},
            { "xiaoxin","蜡笔小新33"},
            { "xiaowanzi","小丸子34"},
            { "dalong","粤语35"},
            { "ali_Shanshan","粤语36"},
            { "ali_Cuijie","东北话37"},
            { "ali_Qingqing","台湾话38"},
            { "ali_Xiaoyue","四川话39"},
            { "WebTTSWS_x2_xiaokun","河南话40"},
            { "ali_Xiaoze","湖南话41"},
            { "WebTTSWS_x2_xiaoying","陕西话42"},
            { "speech_dayaof_csd","山东话43"},
            { "WebTTSWS_x2_xiaowang","湖北话44"},
            { "HW_chinese_huaxiaomin_common","闽南话45"},
            { "WebTTSWS_x2_xiaobao","内蒙普通话46"},
            { "aiscatherine","英语47"},
            { "ali_Abby","英语48"},
            { "ali_Andy","英语49"},
            { "ali_Eric","英语50"},
            { "aisjohn","英语51"},
            { "baidu_0","标准女声52"},
            { "baidu_1","标准男声53"},
            { "baidu_3","情感男声54"},
            { "baidu_4","情感女声55"},
            { "local_xiaoyan", "播报女1(离线)" },
            { "local_xiaofeng", "播报男2(离线)" },
        };
        /// <summary>
        /// 背景音频类型
        /// </summary>
        public static string[,] bgType = new string[,]
        {
            {"广告促销","ggcx" },
            {"专题宣传","ztxc" },
            {"课件多媒体","kjdmt" },
            {"童声配音","tspy" },
            {"节日祝福","jrzf" },
            {"彩铃配音","clpy" },
            {"商超","wbjy" },
        };
        /// <summary>
        /// 背景音频数据
        /// </summary>
        public static string[,] bg = new string[,]
        {
            {"打烊背景音乐","商超","bg/001075.mp3"},
            {"动感背景音乐","商超","bg/001003.mp3"},
            {"节奏背景音乐","商超","bg/001075.mp3"},
            {"轻柔背景音乐","商超","bg/001003.mp3"},
            {"促销神曲1","广告促销","bg/001075.mp3"},
            {"促销神曲2","广告促销","bg/001003.mp3"},
            {"促销神曲3","广告促销","bg/001075.mp3"},
            {"促销神曲4","广告促销","bg/001075.mp3"},
            {"促销神曲5","广告促销","bg/001003.mp3"},
            {"促销神曲6","广告促销","bg/001075.mp3"},
            {"促销神曲7","广告促销","bg/001003.mp3"},
            {"促销神曲8","广告促销","bg/001003.mp3"},
            {"促销神曲9","广告促销","bg/001075.mp3"},
            {"促销神曲10","广告促销","bg/001003.mp3"},
            {"浑厚大气音乐","专题宣传","bg/004007.mp3"},
            {"气势磅礴音乐","专题宣传","bg/004009.mp3"},
            {"经典大气音乐","课件多媒体","bg/003019.mp3"},
            {"轻快音乐","课件多媒体","bg/003009.mp3"},
            {"经典儿歌1","童声配音","bg/007004.mp3"},
            {"经典儿歌2","童声配音","bg/007001.mp3"},
            {"经典儿歌3","童声配音","bg/007005.mp3" },
            {"喜庆元宵","节日祝福","bg/001132.mp3"},
            {"圣诞歌","节日祝福","bg/001099.mp3"},
            {"彩铃配音1","彩铃配音","bg/006032.mp3"},
            {"彩铃配音2","彩铃配音","bg/006028.mp3"},
        };
        /// <summary>
        /// 批处理列表的语音
        /// </summary>
        public static string[,] fyrBatch = new string[,]
        {
            {"base_xiaoyan", "晓燕女1" },
        };

        /// <summary>
        /// FindWindow with a null class name matches any top-level window whose title equals the
        /// given text exactly, hidden windows included.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string IpClassName, string IpWindowName);

        /// <summary>
        /// The named event is held here for the life of the process; while it exists, a second
        /// launch that creates the same name gets createNew false.
        /// </summary>
        public EventWaitHandle ProgramStarted { get; set; }

        public static string GetTitle()
        {
            return title;
        }
        /// <summary>
        /// The paths are relative to the current working directory, and both files must exist for
        /// this to return true.
        /// </summary>
        public static bool isHasLocalVoiceFile()
        {
            if (File.Exists("msc\\res\\tts\\xiaoyan.jet") && File.Exists("msc\\res\\tts\\common.jet"))
            {
                return true;
            }
            return false;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Configuration is loaded first because isDrameTixg reads appConfig, and the window
            // title it alters must be final before the running-instance search below.
            readConfig();

            // createNew is true only for the process that first creates the event named
            // "ZenvaLio"; every later launch opens the existing one.
            bool createNew;
            ProgramStarted = new EventWaitHandle(false, EventResetMode.AutoReset,
              "ZenvaLio", out createNew);
            // The shorter title is applied when the custom-edition code matches, so the search
            // below and later hide and show calls use the same adjusted text.
            if (isDrameTixg())
            {
                title = title.Replace("唱语语音播报系统", "语音播报系统");
            }
            if (createNew == false)
            {
                // If no window has exactly this title, for example because another window is open
                // instead, nothing is brought forward, but this process still exits.
                IntPtr nHandle = FindWindow(null, title);
                //这通过函数返回的句柄，窗体显示出来

                if (nHandle != IntPtr.Zero)
                {
                    // SW_SHOWNORMAL also restores a window hidden earlier with hide, because
                    // FindWindow finds hidden windows too.
                    ShowWindowAsync(nHandle, SW_SHOWNORMAL);
                    //设置给定句柄窗体是前端
                    SetForegroundWindow(nHandle);

                }
                Application.Current.Shutdown();//关闭应用程序当前消息循环触发事件
                // Environment.Exit ends the process immediately, so base.OnStartup and the tray
                // icon code below never run for a duplicate launch.
                System.Environment.Exit(0);//这也是强制关闭
            }

            // base.OnStartup raises the Startup event before the tray icon is fetched.
            base.OnStartup(e);
            // FindResource throws if no resource named "Taskbar" exists, and the cast requires it
            // to be a TaskbarIcon.
            TaskbarIcon = (TaskbarIcon)FindResource("Taskbar");
            // 放在资源里的托盘图标要手动创建
            TaskbarIcon.ForceCreate(false);
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public static void hide()
        {
            // Uses the current title, so it must match the main window's title at the moment of
            // the call.
            IntPtr nHandle = FindWindow(null, title);

            if (nHandle != IntPtr.Zero)
            {
                ShowWindowAsync(nHandle, SW_HIDE);
                IsVisible = false;
            }
        }
        /// <summary>
        /// 显示
        /// </summary>
        public static void show()
        {
            IntPtr nHandle = FindWindow(null, title);
            if (nHandle != IntPtr.Zero)
            {
                ShowWindowAsync(nHandle, SW_SHOWNORMAL);
                IsVisible = true;
            }
        }

        /// <summary>
        /// The target process may have no main window, in which case its MainWindowHandle is zero.
        /// </summary>
        private static void HandleRunningInstance(Process instance)
        {
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNOACTIVATE);
        }

        /// <summary>
        /// 检查进程是否存在
        /// </summary>
        /// <returns></returns>
        private static Process RuningInstance()
        {
            // Scans every process except the current one, matched by Id, and returns the first
            // whose name contains either substring, or null if none does.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                string name = process.ProcessName;
                if (process.Id != current.Id)
                {
                    if (name.Contains("唱语语音播报系统") || name.Contains("ZenvaLio"))
                    {
                        return process;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Cache for GetAllWebBG, shared by all callers.
        /// </summary>
        private static List<sing_broadcast.Model.AudioModel> li = null;

        /// <summary>
        /// 获取wave 网音频列表
        /// </summary>
        /// <returns></returns>
        public static List<sing_broadcast.Model.AudioModel> GetAllWebBG()
        {
            try
            {
                // A successful load is cached for every later caller, but a failure returns null
                // without caching, so the next call tries again.
                if (li != null)
                {
                    return li;
                }
                // GetResourceStream returns null for a missing resource; reading .Stream then
                // throws, which the catch turns into a null result.
                var str = Application.GetResourceStream(new Uri("pack://application:,,,/dub_bgmusic.txt")).Stream;
                // Content that is empty or the JSON literal null deserializes to null, so li stays
                // null and the next call reads the resource again.
                li = JsonConvert.DeserializeObject<List<sing_broadcast.Model.AudioModel>>(new StreamReader(str).ReadToEnd());
                return li;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 获取店铺链接
        /// </summary>
        /// <returns></returns>
        public static string getMyWebsite()
        {
            try
            {
                var url = "/sysOther/getSoftVersion";
                var p = new Dictionary<string, string>() {
                    { "soft","zenvaLioWebSite" },
                };
                // A null or empty response deserializes to null and falls back to the fixed link;
                // a parsed response whose url is null is returned as null.
                var res = JsonConvert.DeserializeObject<model.SysVersion>(api.ApiUtil.get(url, p, false));
                if (res == null)
                {
                    return "https://shop.example";
                }
                return res.url;
            }
            catch
            {
                return "https://shop.example";
            }
        }

        public static Dictionary<DateTime, DateTime> tiaoxius = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Any value that is not one of the listed modes, including "商超模式", opens
                // MainWindow.xaml.
                switch (elteNia.Properties.Settings.Default.AppStartup)
                {
                    case "商超模式":
                        Application.Current.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                        break;
                    case "校园模式":
                        Application.Current.StartupUri = new Uri("MainWindowSchool.xaml", UriKind.Relative);
                        break;
                    case "影院模式":
                        Application.Current.StartupUri = new Uri("MainWindowCinema.xaml", UriKind.Relative);
                        break;
                    case "控制模式":
                        Application.Current.StartupUri = new Uri("MainWindowControl.xaml", UriKind.Relative);
                        break;
                    case "终端模式":
                        Application.Current.StartupUri = new Uri("MainWindowClient.xaml", UriKind.Relative);
                        break;
                    default:
                        Application.Current.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                        break;
                }
                // 启动后最小化：启动窗口在 Startup 之后才建立，排到其后执行
                if (elteNia.Properties.Settings.Default.isMin)
                {
                    Dispatcher.BeginInvoke(new Action(() => MainWindow.WindowState = WindowState.Minimized));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Stays null until readConfig runs in OnStartup, so GetAppConfig returns null if called
        /// earlier.
        /// </summary>
        private static ZenvaLio.model.AppConfig appConfig = null;
        /// <summary>
        /// 读配置
        /// </summary>
        private void readConfig()
        {
            try
            {
                // A missing file or malformed JSON throws, and the catch replaces the result with
                // a default AppConfig.
                string str = elteNia.util.TxtUtil.TxtRead("config.txt");
                appConfig = JsonConvert.DeserializeObject<ZenvaLio.model.AppConfig>(str);
            }
            catch
            {
                appConfig = new ZenvaLio.model.AppConfig();
            }
            finally
            {
                // Also covers file content that deserializes to null without throwing, such as the
                // text null, so appConfig is never null once readConfig returns.
                if (appConfig == null)
                {
                    appConfig = new ZenvaLio.model.AppConfig();
                }
            }
        }

        public static ZenvaLio.model.AppConfig GetAppConfig()
        {
            return appConfig;
        }
        /// <summary>
        /// 是否为定制版
        /// </summary>
        /// <returns></returns>
        public static bool isDrameTixg()
        {
            try
            {
                // The empty default keeps the comparison below false when no config has been
                // loaded yet.
                string drametixcode = string.Empty;
                if (appConfig != null)
                {
                    drametixcode = appConfig.drametixcode;
                }
                // Equals is called on the literal, so a null drametixcode simply yields false
                // instead of throwing.
                if ("YOUR_CUSTOM_EDITION_CODE".Equals(drametixcode))
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }
    }
}
