/*
 * Quartz job that starts or stops background music, chosen by whether the job name begins with
 * "Play" or "Stop". For an external player it launches or kills processes. For the "自带" tool it
 * drives CMediaPlayer instance 0 on the WPF dispatcher, picks files with getNext and chains
 * further files through the player's Next event. TimePlayMusic_ and cur_ hold the settings and the
 * position for those later picks, and the static onNext_ lets each new run detach the previous
 * run's handler.
 */
using ZenvaLio.business;
using ZenvaLio.model;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using elteNia.util;

namespace ZenvaLio.Quartz
{
    internal class PlayOrStopMusicJob : IJob
    {
        /// <summary>
        /// Settings of the run that PlaySelf started; getNext reads its folder and order, so
        /// PlaySelf sets it before the first pick.
        /// </summary>
        private TimePlayMusic TimePlayMusic_;
        /// <summary>
        /// Position for "顺序" order, taken modulo the file count and advanced on each pick.
        /// </summary>
        private int cur_;
        /// <summary>
        /// 上一次挂到播放器 0 的 Next 处理，每次播放前先摘掉
        /// </summary>
        private static Action onNext_;

        public async Task Execute(IJobExecutionContext context)
        {
            string name = context.JobDetail.Key.Name;
            TimePlayMusic page = context.JobDetail.JobDataMap.Get("page") as TimePlayMusic;
            try
            {
                // The page is logged as JSON first; a name matching neither prefix then does
                // nothing.
                Console.WriteLine(name + "_" + JsonConvert.SerializeObject(page));
                if (name.StartsWith("Play"))
                    this.StartPlay(page);
                else if (name.StartsWith("Stop"))
                    this.Stop(page);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void Stop(TimePlayMusic timePlayMusic)
        {
            try
            {
                // A tool with no match keeps this default name, while "自带" stops the in-app player
                // instead of killing any process.
                string processName = "KuGou";
                if ("QQ音乐".Equals(timePlayMusic.playTool))
                    processName = "QQMusic";
                else if ("酷狗音乐".Equals(timePlayMusic.playTool))
                    processName = "KuGou";
                else if ("酷我音乐".Equals(timePlayMusic.playTool))
                    processName = "kwmusic";
                else if ("网易云音乐".Equals(timePlayMusic.playTool))
                    processName = "cloudmusic";
                else if ("自带".Equals(timePlayMusic.playTool))
                {
                    this.SopSelf(timePlayMusic);
                    return;
                }
                // Each process whose name equals processName exactly is killed; an exception from
                // GetProcesses or Kill ends the loop and is swallowed by the empty catch.
                foreach (Process process in Process.GetProcesses())
                {
                    Console.WriteLine(process.ProcessName);
                    if (processName.Equals(process.ProcessName))
                        process.Kill();
                }
            }
            catch
            {
            }
        }

        private void SopSelf(TimePlayMusic timePlayMusic)
        {
            try
            {
                // BeginInvoke only queues the stop and returns at once, so a failure inside the
                // queued action is not caught here.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CMediaPlayer.GetInstace(0).Stop();
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handler for player 0's Next event, picking another file from the same run's settings. It
        /// is bound to this instance, so cur_ keeps advancing across tracks in "顺序" order.
        /// </summary>
        private void OnNext()
        {
            try
            {
                string music = this.getNext();
                CMediaPlayer.GetInstace(0).PlayLocal(music);
            }
            catch
            {
            }
        }

        private void StartPlay(TimePlayMusic timePlayMusic)
        {
            try
            {
                // The launch is skipped when a process named after the player's exe is already running.
                string playToolPath = "";
                if ("自带".Equals(timePlayMusic.playTool))
                {
                    this.PlaySelf(timePlayMusic);
                    return;
                }
                playToolPath = timePlayMusic.playToolPath;
                // ProcessName carries no extension, so a path ending in Player.exe is compared
                // with "Player".
                string playToolName = Path.GetFileNameWithoutExtension(playToolPath);
                bool isRunning = false;
                foreach (Process process in Process.GetProcesses())
                {
                    if (playToolName.Equals(process.ProcessName))
                    {
                        isRunning = true;
                        break;
                    }
                }
                if (isRunning)
                    return;
                Process.Start(playToolPath);
            }
            catch
            {
            }
        }

        private void PlaySelf(TimePlayMusic timePlayMusic)
        {
            try
            {
                this.TimePlayMusic_ = timePlayMusic;
                // The file is picked on the Quartz thread, and only the playback and the handler
                // swap are queued to the dispatcher.
                string music = this.getNext();
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CMediaPlayer.GetInstace(0).PlayLocal(music);
                    // The handler is attached after the first file starts, so only later Next
                    // events reach it. The previous run's handler is removed first, so player 0
                    // keeps only this run's.
                    CMediaPlayer.GetInstace(0).Next -= onNext_;
                    onNext_ = new Action(this.OnNext);
                    CMediaPlayer.GetInstace(0).Next += onNext_;
                }));
            }
            catch
            {
            }
        }

        private string getNext()
        {
            try
            {
                Random random = new Random();
                string path = this.TimePlayMusic_.musicFullDir;
                string playOrder = this.TimePlayMusic_.playOrder;
                // An empty musicFullDir means a random folder: one of the seven built-in relative
                // folders, or one per line of LocalMusicDir.txt when that file exists.
                if (string.IsNullOrWhiteSpace(path))
                {
                    string[] builtInDirs = new string[7]
                    {
            "bg\\彩铃配音",
            "bg\\广告促销",
            "bg\\节日祝福",
            "bg\\课件多媒体",
            "bg\\商超",
            "bg\\童声配音",
            "bg\\专题宣传"
                    };
                    string localMusicDirFile = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "LocalMusicDir.txt");
                    if (File.Exists(localMusicDirFile))
                    {
                        string[] localMusicDirs = TxtUtil.ReadAllLines(localMusicDirFile);
                        // With 3 lines in the file the index runs 0 to 9; 8 picks
                        // localMusicDirs[1] and 4 picks builtInDirs[4].
                        int index = random.Next(0, 7 + localMusicDirs.Length);
                        path = index >= 7 ? localMusicDirs[index - 7] : builtInDirs[index];
                    }
                    else
                    {
                        int index = random.Next(0, builtInDirs.Length);
                        path = builtInDirs[index];
                    }
                }
                // The built-in entries are relative paths, so here they resolve against the
                // process's current directory.
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                FileInfo[] mp3Files = directoryInfo.Exists ? directoryInfo.GetFiles("*.mp3") : new FileInfo[0];
                FileInfo[] wavFiles = directoryInfo.Exists ? directoryInfo.GetFiles("*.wav") : new FileInfo[0];
                if (mp3Files.Length < 1 && wavFiles.Length < 1)
                {
                    // This fallback runs when the first folder is missing or holds no audio.
                    directoryInfo = new DirectoryInfo(Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "bg\\" + directoryInfo.Name));
                    mp3Files = directoryInfo.GetFiles("*.mp3");
                    wavFiles = directoryInfo.GetFiles("*.wav");
                }
                // The index runs over the mp3 files first, then the wav files. With 3 mp3 and 2
                // wav files, index 4 gives wavFiles[1].
                int fileIndex = random.Next(0, mp3Files.Length + wavFiles.Length);
                // In "顺序" order the random index is replaced: with 5 files and cur_ at 7,
                // fileIndex becomes 2.
                if ("顺序".Equals(playOrder))
                {
                    fileIndex = this.cur_ % (mp3Files.Length + wavFiles.Length);
                    ++this.cur_;
                }
                return fileIndex >= mp3Files.Length ? wavFiles[fileIndex - mp3Files.Length].FullName : mp3Files[fileIndex].FullName;
            }
            catch
            {
            }
            // Null comes back from any failure above, including no audio in either folder: the
            // random index 0 then lands on an empty wav array, and "顺序" order takes a modulo by
            // zero.
            return null;
        }
    }
}
