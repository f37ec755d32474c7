/*
 * Shows the scheduled playback tasks in a grid, holds them in the shared _li collection, saves
 * that collection as JSON to timer\task.txt and registers one Quartz job per task, keyed by its
 * id. Tasks arrive from the saved file at load and from Messenger messages. On polling machines
 * they also come from the /dubTask/syn endpoint every 15 seconds, where getOpType turns each
 * server record into an add, update, delete or no-op. A machine with App.isCanOffLine set pushes
 * its isMulti tasks to the same endpoint through synchronousWeb, and the bgMusicAudioFile field
 * carries the task JSON that getOpType later decodes. play and stop pick one of three players by
 * the playClass setting: a WPF MediaPlayer per task, a blocking SoundPlayer on a pool thread
 * behind a static mutex, or an NAudio queue drained by a 22-second timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Aliyun.OSS.Samples;
using System.IO;
using ZenvaLio.model;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using ZenvaLio.Quartz;
using sing_broadcast;
using System.Windows.Threading;
using elteNia.api;
using ZenvaLio.util;
using System.Media;
using NAudio.Wave;
using System.Threading;
using elteNia;
using elteNia.sqlLite;
using System.Collections.Concurrent;
using elteNia.util;
using ZenvaLio.business;
using System.Data.SQLite;
using Quartz;

#pragma warning disable 612, 618

namespace ZenvaLio.pages
{
    /// <summary>
    /// TimerListPage.xaml 的交互逻辑
    /// </summary>
    public partial class TimerListPage : Page
    {

        /// <summary>
        /// The one list of tasks, bound to the grid and saved to task.txt. It is created lazily by
        /// whichever of Window_Loaded, AddTime or AddTime2 runs first. The play, stop and sync
        /// paths search it by id, so ids are expected to be unique in it.
        /// </summary>
        private ObservableCollection<TimerTask> _li;

        /// <summary>
        /// Polling timer for server task records. duodian creates it once and the null check keeps
        /// later duodian calls from adding a second timer.
        /// </summary>
        private DispatcherTimer mDataTimer;

        /// <summary>
        /// Drives StartPlay every 22 seconds for the NAudio player (playClass 2). It is created
        /// only in Window_Loaded, so switching playClass to 2 later does not start it until the
        /// page loads again.
        /// </summary>
        private DispatcherTimer dispatcherTimerWaveOut;

        /// <summary>
        /// Shared NAudio output for play3 and StartPlay, so at most one queued task plays at a
        /// time. StopPlay disposes it and sets it to null, and StartPlay then builds a fresh one.
        /// </summary>
        private WaveOut waveOut = null;

        /// <summary>
        /// StopPlay sets this and StartPlay clears it. Dd_PlaybackStopped reads it to tell a manual
        /// stop, after which the queue must not advance, from a natural end of the audio.
        /// </summary>
        private bool isHandStop = false;



        /// <summary>
        /// FIFO of tasks waiting for the NAudio player. play3 appends to it, and StartPlay removes
        /// index 0 only after Play has been called, so a task whose Init or Play throws stays at
        /// the head and is tried again on the next tick.
        /// </summary>
        private List<TimerTask> praparePlayTimerTasks = new List<TimerTask>();

        /// <summary>
        /// One SoundPlayer shared by all play2 calls. The static mutex lets only one pool thread
        /// set its SoundLocation and play it at a time.
        /// </summary>
        private SoundPlayer soundPlayer;

        /// <summary>
        /// Static, so it serializes play2 playback across all instances of this page, not only this
        /// one.
        /// </summary>
        private static Mutex mutex = new Mutex();

        /// <summary>
        /// Active play1 players keyed by task id. stop1 closes the matching one, and ReSetVolume
        /// restores volumes only once this dictionary is empty.
        /// </summary>
        private Dictionary<string, System.Windows.Media.MediaPlayer> mediaPlayerList = new Dictionary<string, System.Windows.Media.MediaPlayer>();
        /// <summary>
        /// Stop requests for play2, by task id. The looping branch of play2 checks this list after
        /// each full play-through and breaks when its id is present.
        /// </summary>
        private List<string> soundPlayerList = new List<string>();

        /// <summary>
        /// Registers the Messenger handlers before the page loads. Exceptions during registration
        /// are swallowed, so the page still constructs.
        /// </summary>
        public TimerListPage()
        {
            InitializeComponent();

            try
            {
                //后台推送过来的任务，轮询通过此方法
                Messenger.Default.Register<TimerTask>(this, (obj) =>
                {
                    // A task pushed with the "AddTime" token is added, or replaces the task with
                    // the same id, through AddTime.
                    AddTime(obj);
                }, "AddTime");
                //列表窗口删除的任务，按 id 找到后删除
                Messenger.Default.Register<TimerTask>(this, (obj) =>
                {
                    // The lookup is by id because the message may carry a different instance than
                    // the one held in _li, and DeleteTime removes the object it is given.
                    TimerTask item = _li.FirstOrDefault(x => x.id.Equals(obj.id));
                    if (item != null)
                    {
                        DeleteTime(item);
                    }
                }, "DeleteTime");
                //轮询多店任务的设置，在app启动后
                Messenger.Default.Register<int>(1, (obj) =>
                {
                    // The "duodian" token lets other code start polling after the app has started.
                    // This handler is registered with the value 1 as its recipient rather than
                    // with this page.
                    duodian(obj);
                }, "duodian");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Starts the 15-second server poll only when subVersion is "多店版" and App.isCanOffLine is
        /// false. The machine where App.isCanOffLine is true publishes through synchronousWeb
        /// instead, so one side polls and the other publishes.
        /// </summary>
        private void duodian(int obj)
        {
            try
            {
                if (!("多店版".Equals(elteNia.Properties.Settings.Default.subVersion)))
                {
                    return;
                }
                if (App.isCanOffLine)
                {
                    return;
                }

                // This method runs both from Window_Loaded and from the messenger, so the null
                // check is what keeps the timer from starting twice.
                if (mDataTimer == null)
                {
                    mDataTimer = new DispatcherTimer();
                    mDataTimer.Tick += DataTimer_Tick;
                    //每隔15秒钟轮询
                    mDataTimer.Interval = TimeSpan.FromSeconds(15);
                    mDataTimer.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a task, or replaces the task with the same id at the same row, then reschedules it
        /// and pushes it to the server. Example: with _li = [A, B, C] and an incoming B', B's job
        /// is removed, B' goes in at index 1 and its job is started. Unlike the poll handlers, this
        /// method does not write task.txt.
        /// </summary>
        private void AddTime(TimerTask obj)
        {
            TimerTask oldObj = null;
            if (_li == null)
            {
                _li = new ObservableCollection<TimerTask>();
            }

            int removeIndex = -1;
            for (int i = 0; i < _li.Count; i++)
            {
                TimerTask timerTaskItem = _li[i];
                if (obj.id.Equals(timerTaskItem.id))
                {
                    // The old job has to be removed before StartScheduledTask below, because both
                    // jobs are keyed by the same id.
                    RemoveScheduledTask(timerTaskItem);
                    removeIndex = i;
                    oldObj = timerTaskItem;
                    break;
                }
            }
            if (removeIndex < 0)
            {
                _li.Add(obj);
            }
            else
            {
                _li.RemoveAt(removeIndex);
                _li.Insert(removeIndex, obj);
            }

            // Reassigning ItemsSource covers the case where _li was just created. Refresh redraws
            // a row whose item was replaced in place.
            this.dataGrid.ItemsSource = _li;
            this.dataGrid.Items.Refresh();
            StartScheduledTask(obj);

            // oldObj tells synchronousWeb whether this was a new task (null) or a change to an
            // existing one.
            synchronousWeb(obj, oldObj);
        }

        /// <summary>
        /// Publishes a task to /dubTask/syn, but only on the "多店版" machine where App.isCanOffLine
        /// is true. A new task is sent only if isMulti is 1. An existing task is sent if isMulti is
        /// 1, or, when isMulti has dropped to 0, with isDelete set to 1. The status field carries
        /// isDelete, and getOpType on a polling machine compares it with "1" to choose Delete.
        /// </summary>
        private void synchronousWeb(TimerTask obj, TimerTask old)
        {
            try
            {
                if (!App.isCanOffLine)
                {
                    return;
                }
                if (!"多店版".Equals(elteNia.Properties.Settings.Default.subVersion))
                {
                    return;
                }

                bool doSync = false;
                string dubUrl = "";
                if (old == null)
                {
                    if (obj.isMulti == 1)
                    {
                        doSync = true;
                    }
                }
                else
                {
                    //修改
                    if (obj.isMulti == 1)
                    {
                        doSync = true;
                    }
                    if (obj.isMulti == 0)
                    {
                        // This changes the caller's object, so the task left in _li also carries
                        // isDelete = 1 afterwards.
                        obj.isDelete = 1;
                        doSync = true;
                    }
                }


                if (!doSync)
                {
                    return;
                }

                // Also uploads the dub audio if it is missing. The returned name is the id plus
                // ".mp3", e.g. id "t7" gives "t7.mp3", which polling machines download into their
                // temp folder.
                dubUrl = getWebResult(obj.workId, obj.id);

                string url = "/dubTask/syn";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                var registerCode = elteNia.Properties.Settings.Default.RegisterCode;

                dic.Add("id", obj.id);
                dic.Add("fyr", "");
                dic.Add("bgmusic", "");
                // When the task has no detail, the text comes from the works table. It is sent as
                // Base64 of its UTF-8 bytes, and getOpType decodes it back into detail on the
                // receiving side.
                string content = obj.detail;
                if (string.IsNullOrWhiteSpace(content))
                {
                    content = getContent(obj.workId);
                }
                string contentBase64 = Convert.ToBase64String(Encoding.GetEncoding("utf-8").GetBytes(content));
                dic.Add("content", contentBase64);
                // These voice and volume values are fixed for every task; nothing in this method
                // reads them from the task.
                dic.Add("fyrYusu", "51");
                dic.Add("fyrYudiao", "51");
                dic.Add("fyrYinliang", "100");
                dic.Add("bgYinliang1", "100");
                dic.Add("bgYinliang2", "40");
                dic.Add("status", obj.isDelete + "");
                dic.Add("registerCode", registerCode);
                dic.Add("machineCode", "isMulti");
                dic.Add("result", dubUrl);
                // The whole task JSON is sent in bgMusicAudioFile as Base64 of UTF-8. getOpType
                // reverses exactly this to rebuild the schedule fields.
                dic.Add("bgMusicAudioFile", Convert.ToBase64String(Encoding.GetEncoding("utf-8").GetBytes(JsonConvert.SerializeObject(obj))));

                // remark comes from HmacSHA1Encrypt applied to the upper-cased MD5 of registerCode
                // followed by the id, together with the configured dubAppsecretKey. It therefore
                // differs per task and per registration.
                string remark = EncryptUtil.HmacSHA1Encrypt(EncryptUtil.MD5(registerCode + obj.id).ToUpper(), Aliyun.OSS.Samples.Config.dubAppsecretKey);
                dic.Add("remark", remark);

                //非业务服务器 使用iscf, 业务服务器使用api_pc接口
                bool apiPc = false;
                // A configured ApplicationServerUrl sets the apiPc flag for ApiUtil.post.
                // DataTimer_Tick applies the same rule.
                if (!string.IsNullOrWhiteSpace(elteNia.App.GetAppConfig().ApplicationServerUrl))
                {
                    apiPc = true;
                }
                ApiUtil.post(url, dic, apiPc);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Makes sure &lt;key&gt;.mp3 exists in the configured store, converting the task's audio
        /// first when it does not. workId is read as the path of a WAV file, and the MP3 is written
        /// beside it with ".mp3" appended, e.g. C:\x\a.wav gives C:\x\a.wav.mp3. When FileStorePath
        /// is set the MP3 is copied there; otherwise it is uploaded to the dub bucket. Exceptions
        /// are swallowed and the name is returned either way, so callers cannot tell whether the
        /// file is in place.
        /// </summary>
        private string getWebResult(string workId, string key)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(elteNia.App.GetAppConfig().FileStorePath))
                {
                    if (!File.Exists(Path.Combine(elteNia.App.GetAppConfig().FileStorePath, key + ".mp3")))
                    {
                        string fileName = workId;
                        var mp3FileName = fileName + ".mp3";
                        // On Windows versions below 6, FFmpegUtil does the conversion. Otherwise
                        // NAudio reads the WAV and LAME encodes it with the ABR_128 preset.
                        if (Environment.OSVersion.Version.Major < 6)
                        {
                            FFmpegUtil.Convert(fileName, mp3FileName, 16000, 16, 1, true);
                        }
                        else
                        {
                            using (var reader = new WaveFileReader(fileName))
                            {
                                using (var writer = new NAudio.Lame.LameMP3FileWriter(mp3FileName, reader.WaveFormat, NAudio.Lame.LAMEPreset.ABR_128))
                                {
                                    reader.CopyTo(writer);
                                }
                            }
                        }

                        // File.Copy is called without overwrite, so the existence check above is
                        // what keeps a second call from failing here.
                        File.Copy(mp3FileName, Path.Combine(elteNia.App.GetAppConfig().FileStorePath, key + ".mp3"));
                    }
                }
                else
                {
                    // Same conversion as above, but the object-storage existence check replaces
                    // the local one and the MP3 is uploaded under the key name.
                    if (!GetObjectSample.CheckObjectExists(Config.dubBucketName, key + ".mp3"))
                    {
                        string fileName = workId;
                        var mp3FileName = fileName + ".mp3";
                        if (Environment.OSVersion.Version.Major < 6)
                        {
                            FFmpegUtil.Convert(fileName, mp3FileName, 16000, 16, 1, true);
                        }
                        else
                        {
                            using (var reader = new WaveFileReader(fileName))
                            {
                                using (var writer = new NAudio.Lame.LameMP3FileWriter(mp3FileName, reader.WaveFormat, NAudio.Lame.LAMEPreset.ABR_128))
                                {
                                    reader.CopyTo(writer);
                                }
                            }
                        }
                        PutObjectSample.PutObjectWithHeader(Config.dubBucketName, mp3FileName, key + ".mp3");
                    }
                }
            }
            catch
            {

            }

            return key + ".mp3";
        }


        /// <summary>
        /// Shows the selected task's text, using detail when present and otherwise the text from
        /// the works table.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                TimerTask obj = this.dataGrid.SelectedItem as TimerTask;
                if (obj == null)
                {
                    return;
                }
                var workId = obj.workId;
                var content = obj.detail;
                if (string.IsNullOrWhiteSpace(content))
                    content = getContent(workId);
                this.textBox.Text = content;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reads the text of a works row by id: ptext when it is not blank, else detail, or "" when
        /// no row matches. Single quotes in workId are doubled before it is wrapped in quotes, e.g.
        /// a'b becomes 'a''b'.
        /// </summary>
        private string getContent(string workId)
        {

            var fieldArr = new string[]{ "id" ,
            "title" ,//标题
            "type", //类型
            "create_time" , //生成时间
            "status" , //状态
            "oss_key" ,//文案key
            "voice_name" , //发音人
            "speed" , //速度
            "volume" , //音量
            "pitch" , //语调
            "rdn" ,//静态\自定义
            "ptext" , //原文案
            "bg_music" , //背景音乐
            "detail"/*最终使用的文案*/,
            "bg_volume1", //配音音量
            "bg_volume2"//背景音量
            };

            var whereField = new string[] { "id" };
            var whereSysbol = new string[] { "=" };
            var whereValue = new string[] { "'" + (workId ?? "").Replace("'", "''") + "'" };
            SQLiteDataReader sqlReader = SqLiteFactory.GetInstance().ReadTable("works", fieldArr, whereField, whereSysbol, whereValue, "order by create_time desc");

            // Only the first row is read. With the descending create_time order, that is the
            // newest row for the id.
            if (sqlReader.Read())
            {
                var item = sqlReader.GetString(sqlReader.GetOrdinal("ptext"));
                if (string.IsNullOrWhiteSpace(item))
                {
                    item = sqlReader.GetString(sqlReader.GetOrdinal("detail"));
                }
                return item;
            }
            return "";
        }



        /// <summary>
        /// Restores tasks from task.txt, schedules each one and binds the grid. It then starts the
        /// NAudio queue timer for playClass 2 and tries to start polling. Each stage has its own
        /// try, so a bad file does not keep the timers from starting.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //从本地配置文件读取任务
                var info = TxtUtil.TxtRead(Path.Combine(Config.commonApplicationData, "timer\\task.txt"));
                List<TimerTask> ts = new List<TimerTask>();
                if (!string.IsNullOrWhiteSpace(info))
                {
                    // The file holds the JSON array written by the SerializeObject(_li) calls
                    // elsewhere on this page.
                    ts = JsonConvert.DeserializeObject<List<TimerTask>>(info);
                }
                if (_li == null)
                {
                    _li = new ObservableCollection<TimerTask>();
                }
                foreach (var item in ts)
                {
                    // Each task is scheduled as it is added. StartScheduledTask itself skips tasks
                    // whose status is true.
                    StartScheduledTask(item);
                    _li.Add(item);
                }

                this.dataGrid.ItemsSource = _li;
                // More than 10 tasks hides the add button: 11 loaded tasks hide it, 10 do not. The
                // check runs only at load.
                if (_li.Count > 10)
                {
                    this.addBtn.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch
            {

            }


            try
            {
                //如果是播放方式3， 每隔22秒播放一次音乐
                if (elteNia.Properties.Settings.Default.playClass == 2)
                {
                    if (dispatcherTimerWaveOut == null)
                    {
                        dispatcherTimerWaveOut = new DispatcherTimer();
                        dispatcherTimerWaveOut.Tick += DataTimer_TickdWaveOut;
                        //每隔22秒钟播放一次查询结果
                        dispatcherTimerWaveOut.Interval = TimeSpan.FromSeconds(22);
                        dispatcherTimerWaveOut.Start();
                    }
                }
            }
            catch
            {
            }

            try
            {
                duodian(0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each tick tries to start the next queued task. StartPlay returns early when the queue is
        /// empty or audio is already playing.
        /// </summary>
        private void DataTimer_TickdWaveOut(object sender, EventArgs e)
        {
            StartPlay();
        }



        /// <summary>
        /// Polls the server for the task records meant for this machine and reconciles _li with
        /// them. The machine code sent is the registration machine code, the local IP address and
        /// GetMoAddress joined together. Local isMulti tasks missing from the reply are deleted
        /// first, then getOpType classifies each record and the result is applied. Any exception
        /// aborts the rest of the tick silently, and the next tick comes 15 seconds later.
        /// </summary>
        private void DataTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                string url = "/dubTask/syn";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                var registerCode = elteNia.Properties.Settings.Default.RegisterCode;
                var machineCode = OperateHttpWeb.getRegisterMachineCode() + ZenvaLio.util.IPAddress.GetLocalIPAddress() + MachineCode.GetMoAddress();
                dic.Add("machineCode", machineCode);
                dic.Add("registerCode", registerCode);

                //非业务服务器 使用iscf, 业务服务器使用api_pc接口
                bool apiPc = false;
                if (!string.IsNullOrWhiteSpace(elteNia.App.GetAppConfig().ApplicationServerUrl))
                {
                    apiPc = true;
                }
                var ss = ApiUtil.post(url, dic, apiPc);

                //后台任务集合
                List<TaskDubReal> tasks = JsonConvert.DeserializeObject<List<TaskDubReal>>(ss);


                //本地任务集合中 在后台不存在，本地任务需要删除，表示被执行删除操作
                List<TimerTask> taskDel = new List<TimerTask>();
                // Deletions are collected first because DeleteTime removes from _li, which would
                // break this foreach if done inline. Tasks with isMulti 0 exist only on this
                // machine and are never removed here.
                foreach (var localItem in _li)
                {
                    if (localItem.isMulti == 1 && !InServer(localItem, tasks))
                    {
                        taskDel.Add(localItem);
                    }
                }
                foreach (var localItemDel in taskDel)
                {
                    DeleteTime(localItemDel);
                }

                // A record whose audio path leaves the temp folder, or one that is marked deleted
                // and unknown locally, yields "None" and is skipped.
                foreach (var item in tasks)
                {
                    TimerTask updateObj = null;
                    string opType = getOpType(item, out updateObj);
                    switch (opType)
                    {
                        case "Add":
                            AddTime2(updateObj);
                            break;
                        case "Update":
                            UpdateTime(updateObj);
                            break;
                        case "Delete":
                            DeleteTime(updateObj);
                            break;
                        case "None":
                            break;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns true when any server record has the task's id, compared with string Equals.
        /// </summary>
        private bool InServer(TimerTask timerTask, List<TaskDubReal> li)
        {
            try
            {
                foreach (TaskDubReal item in li)
                {
                    if (timerTask.id.Equals(item.id))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        ///     轮询到后台有新增的任务
        /// </summary>
        /// <param name="addOrUpdateObj"></param>
        private void AddTime2(TimerTask addOrUpdateObj)
        {
            if (_li == null)
            {
                _li = new ObservableCollection<TimerTask>();
            }
            // No id check is made here. getOpType returns "Add" only when no task in _li has that
            // id.
            _li.Add(addOrUpdateObj);
            this.dataGrid.ItemsSource = _li;
            this.dataGrid.Items.Refresh();
            StartScheduledTask(addOrUpdateObj);

            // Saves the whole list, so the added task is restored by Window_Loaded after a
            // restart.
            var dd = JsonConvert.SerializeObject(_li);
            TxtUtil.Write(Path.Combine(Config.commonApplicationData, "timer\\task.txt"), dd);
        }

        /// <summary>
        ///     轮询到后台有修改的任务
        /// </summary>
        /// <param name="addOrUpdateObj"></param>
        private void UpdateTime(TimerTask addOrUpdateObj)
        {
            // getOpType has already copied the server's fields into the instance held in _li, so
            // only the redraw, the rescheduling and the save remain.
            this.dataGrid.Items.Refresh();
            // Removing first is needed because the new job reuses the same id. It also stops any
            // audio of this task that is playing.
            RemoveScheduledTask(addOrUpdateObj);
            StartScheduledTask(addOrUpdateObj);

            var dd = JsonConvert.SerializeObject(_li);
            TxtUtil.Write(Path.Combine(Config.commonApplicationData, "timer\\task.txt"), dd);
        }

        /// <summary>
        ///     轮询到后台有删除的任务
        /// </summary>
        /// <param name="addOrUpdateObj"></param>
        private void DeleteTime(TimerTask addOrUpdateObj)
        {
            // Removes the given instance, so callers pass the object taken from _li. After the
            // grid refresh, its playback is stopped and its job removed.
            _li.Remove(addOrUpdateObj);
            this.dataGrid.Items.Refresh();
            RemoveScheduledTask(addOrUpdateObj);

            var dd = JsonConvert.SerializeObject(_li);
            TxtUtil.Write(Path.Combine(Config.commonApplicationData, "timer\\task.txt"), dd);
        }

        /// <summary>
        ///     判断本地任务和远程任务是 增加 or 修改
        /// </summary>
        /// <param name="task"></param>
        /// <param name="updateObj"></param>
        private string getOpType(TaskDubReal task, out TimerTask updateObj)
        {
            // Classifies one server record against _li and returns "Add", "Update", "Delete" or
            // "None", with updateObj set to the task to act on. bgMusicAudioFile is decoded from
            // Base64 UTF-8 into the task JSON that synchronousWeb sent.
            updateObj = null;
            string opType = "Add";
            //远程数据Bgmusic
            byte[] e = System.Convert.FromBase64String(task.bgMusicAudioFile);
            var ansStr = System.Text.Encoding.UTF8.GetString(e);
            TimerTask taskObj = JsonConvert.DeserializeObject<TimerTask>(ansStr);
            // 比较这两个task对象的属性值
            foreach (var item in _li)
            {
                if (item.id.Equals(task.id))
                {
                    updateObj = item;
                    // A status of "1" is the isDelete flag set by the publishing machine, e.g.
                    // after it deletes the task or sets isMulti to 0.
                    if ("1".Equals(task.status))
                    {
                        return "Delete";
                    }
                    // Only the schedule fields are compared. A change to content or title alone
                    // returns "None" and is not applied.
                    if (taskObj.status.Equals(item.status) &&
                        taskObj.type.Equals(item.type) &&
                        taskObj.minute.Equals(item.minute) &&
                        taskObj.hour.Equals(item.hour) &&
                        taskObj.times.Equals(item.times) &&
                        taskObj.hour2.Equals(item.hour2) &&
                        taskObj.minute2.Equals(item.minute2) &&
                        taskObj.duration.Equals(item.duration) &&
                        taskObj.Interval.Equals(item.Interval) &&
                        taskObj.days == item.days)
                    {
                        return "None";
                    }
                    //按总部的播放设置更新
                    item.status = taskObj.status;
                    item.type = taskObj.type;
                    item.hour = taskObj.hour;
                    item.minute = taskObj.minute;
                    item.hour2 = taskObj.hour2;
                    item.minute2 = taskObj.minute2;
                    item.times = taskObj.times;
                    item.duration = taskObj.duration;
                    item.Interval = taskObj.Interval;
                    item.days = taskObj.days;
                    item.content = taskObj.content;
                    return "Update";
                }
            }
            // An unknown record that is already marked deleted is ignored rather than downloaded.
            if ("1".Equals(task.status))
            {
                return "None";
            }
            // From here a new local task is built and its audio fetched before "Add" is returned.
            updateObj = new TimerTask();
            byte[] aa = System.Convert.FromBase64String(task.content);
            var content = System.Text.Encoding.UTF8.GetString(aa);
            // The record's content is Base64 UTF-8 text, the reverse of what synchronousWeb sends.
            updateObj.detail = content;
            updateObj.id = task.id;
            updateObj.content = taskObj.content;
            updateObj.title = taskObj.title;

            //声音文件     
            var tempDir = Path.GetFullPath(Path.Combine(Config.commonApplicationData, "temp"));
            // result is the file name sent by the publisher, e.g. "t7.mp3" resolves to
            // <temp>\t7.mp3. A name that resolves outside the temp folder, such as one with ..\
            // segments or a rooted path, fails the prefix check, and the record is skipped with
            // "None".
            var mp3FileName = Path.GetFullPath(Path.Combine(tempDir, task.result ?? ""));
            // The separator is appended so that a sibling folder such as temp2 cannot pass as a
            // prefix of temp.
            if (!mp3FileName.StartsWith(tempDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                updateObj = null;
                return "None";
            }
            var fileName = mp3FileName + ".wav";
            var dubUrl = "";
            // A configured FileServerUrl takes precedence and is joined to result with a
            // backslash. Otherwise the file is fetched from the dub bucket under the same name.
            if (!string.IsNullOrWhiteSpace(elteNia.App.GetAppConfig().FileServerUrl))
            {
                dubUrl = elteNia.App.GetAppConfig().FileServerUrl + "\\" + task.result;
                OperateHttpWeb.HttpDownload(dubUrl, mp3FileName);
            }
            else
            {
                //oss获取音频文件
                GetObjectSample.GetObject(Config.dubBucketName, task.result, mp3FileName);
            }

            //mp3文件转wav 
            using (Mp3FileReader reader = new Mp3FileReader(mp3FileName))
            {
                // The MP3 is decoded to PCM and saved as <mp3>.wav, e.g. t7.mp3.wav. SoundPlayer
                // in play2 and WaveFileReader in getWebResult both read workId as a WAV path.
                using (WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(reader))
                {
                    WaveFileWriter.CreateWaveFile(fileName, pcmStream);
                }
            }

            updateObj.workId = fileName;

            updateObj.indexRButton = taskObj.indexRButton;
            updateObj.status = taskObj.status;
            updateObj.type = taskObj.type;
            updateObj.hour = taskObj.hour;
            updateObj.minute = taskObj.minute;
            updateObj.times = taskObj.times;
            updateObj.hour2 = taskObj.hour2;
            updateObj.minute2 = taskObj.minute2;
            updateObj.duration = taskObj.duration;
            updateObj.Interval = taskObj.Interval;
            updateObj.days = taskObj.days;
            //标记为总部的定时任务
            updateObj.isMulti = 1;
            return opType;
        }



        /// <summary>
        ///     启动倒计时
        /// </summary>
        /// <param name="task"></param>
        private void StartScheduledTask(TimerTask task)
        {
            try
            {
                // A true status means no job is created for the task.
                if (task.status)
                {
                    return;
                }

                string type = task.type;
                switch (type)
                {
                    case "0":
                        // Type "0" repeats every hour:minute. For example, hour 1 and minute 30
                        // give (1 * 60 + 30) * 60 = 5400 seconds between runs. Both zero give 0
                        // seconds, the case that play1 and play2 treat as looping playback.
                        var sconds = (task.hour * 60 + task.minute) * 60;
                        QuartzHelper.Instance.StartJobExecuteInterval<PlayJob>(this, sconds, task.id, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
                        break;
                    case "1":
                        // schdule by cron: ss mm hh * * ?
                        var cron = String.Format("0 {0} {1} * * ?", task.minute, task.hour);
                        if (!String.IsNullOrWhiteSpace(task.days) && !"每天".Equals(task.days))
                        {
                            // schdule by cron:  ss mm hh ? * MON,TUE
                            var days = task.days.Replace("周", "").Replace("一", "MON").Replace("二", "TUE").Replace("三", "WED").Replace("四", "THU").Replace("五", "FRI").Replace("六", "SAT").Replace("日", "SUN").Replace("、", ",");
                            cron = String.Format("0 {0} {1} ? * {2}", task.minute, task.hour, days);
                        }
                        // The job name is the task id, which is the key RemoveScheduledTask later
                        // uses to remove it.
                        QuartzHelper.Instance.StartJobExecuteByCron<PlayJob>(this, cron, task.id, null, null, null, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
                        break;
                    case "2":
                        #region 时间间隔

                        // Type "2" plays between hour:minute and hour2:minute2 on the chosen
                        // weekdays, with Interval passed to the daily schedule.
                        var weekSet = new System.Collections.Generic.HashSet<DayOfWeek>();
                        if (!String.IsNullOrWhiteSpace(task.days))
                        {
                            // days = "一、二、三、四、五、六、日"
                            if (task.days.Contains("一"))
                            {
                                weekSet.Add(DayOfWeek.Monday);
                            }
                            if (task.days.Contains("二"))
                            {
                                weekSet.Add(DayOfWeek.Tuesday);
                            }
                            if (task.days.Contains("三"))
                            {
                                weekSet.Add(DayOfWeek.Wednesday);
                            }
                            if (task.days.Contains("四"))
                            {
                                weekSet.Add(DayOfWeek.Thursday);
                            }
                            if (task.days.Contains("五"))
                            {
                                weekSet.Add(DayOfWeek.Friday);
                            }
                            if (task.days.Contains("六"))
                            {
                                weekSet.Add(DayOfWeek.Saturday);
                            }
                            if (task.days.Contains("日"))
                            {
                                weekSet.Add(DayOfWeek.Sunday);
                            }
                        }
                        // "每天" contains none of the weekday characters checked above, so it needs
                        // its own branch to fill all seven days. No day ticked also means every day, as in type "1".
                        if ("每天".Equals(task.days) || weekSet.Count == 0)
                        {
                            weekSet.Add(DayOfWeek.Monday);
                            weekSet.Add(DayOfWeek.Tuesday);
                            weekSet.Add(DayOfWeek.Wednesday);
                            weekSet.Add(DayOfWeek.Thursday);
                            weekSet.Add(DayOfWeek.Friday);
                            weekSet.Add(DayOfWeek.Saturday);
                            weekSet.Add(DayOfWeek.Sunday);
                        }

                        // When Interval is 0, play1 and play2 loop the audio themselves until
                        // hour2:minute2.
                        TimeOfDay StartTime = TimeOfDay.HourAndMinuteOfDay(task.hour, task.minute);
                        TimeOfDay EndTime = TimeOfDay.HourAndMinuteOfDay(task.hour2, task.minute2);
                        var TimesPerDay = task.Interval;
                        //每天两份时间内，隔多长时间播放一次
                        QuartzHelper.Instance.StartJobExecuteWithDailyTimeIntervalSchedule<PlayJob>(this, TimesPerDay, StartTime, EndTime, weekSet, task.id, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");

                        #endregion
                        break;
                }
            }
            catch (Exception ee)
            {
                // Scheduling errors are shown to the user, and the task stays in _li without a
                // job.
                System.Windows.MessageBox.Show(ee.Message);
            }

        }

        private void RemoveScheduledTask(TimerTask task)
        {
            // Stopping comes before the job is removed. For playClass 1 this only records a stop
            // request. For playClass 2 it stops whatever the NAudio player is playing, since stop3
            // ignores the id.
            stop(task.id);
            QuartzHelper.Instance.RemoveJob(task.id, "JOB_GROUP_NAME", null, "TRIGGER_GROUP_NAME");
        }

        private void deleteHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var obj = this.dataGrid.SelectedItem as TimerTask;
                if (obj == null)
                {
                    MessageBox.Show("请先选择要删除的列");
                    return;
                }
                // Only the machine with App.isCanOffLine set may delete isMulti tasks. A poller
                // that deleted one locally would have it re-added as "Add" on the next poll,
                // because the server still lists it.
                if (!App.isCanOffLine && obj.isMulti == 1)
                {
                    MessageBox.Show("该任务为总部任务，您无权删除.");
                    return;
                }
                TimerTask delObj = null;
                // The break right after Remove is required, because continuing the foreach after
                // changing _li would throw.
                foreach (var item in _li)
                {
                    if (item.id.Equals(obj.id))
                    {
                        _li.Remove(item);
                        RemoveScheduledTask(item);
                        delObj = item;
                        break;
                    }
                }
                this.dataGrid.Items.Refresh();

                // Passing the task as both new and old takes the update branch of synchronousWeb.
                // That branch sends the task with status 1, so polling machines delete it.
                if (delObj.isMulti == 1)
                {
                    delObj.isDelete = 1;
                    synchronousWeb(delObj, delObj);
                }
                var dd = JsonConvert.SerializeObject(_li);
                TxtUtil.Write(Path.Combine(Config.commonApplicationData, "timer\\task.txt"), dd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Routes a stop by the current playClass: 0 closes the task's MediaPlayer, 1 records a
        /// request that play2 sees after the current play-through, and 2 stops the NAudio output.
        /// Other values do nothing.
        /// </summary>
        public void stop(string name)
        {

            if (elteNia.Properties.Settings.Default.playClass == 0)
            {
                stop1(name);
            }
            else if (elteNia.Properties.Settings.Default.playClass == 1)
            {
                stop2(name);
            }
            else if (elteNia.Properties.Settings.Default.playClass == 2)
            {
                stop3(name);
            }

        }

        private void stop3(string name)
        {
            StopPlay();
        }
        private void stop2(string name)
        {
            // The id stays in the list until play2 next starts a looping play for it, which
            // removes it.
            soundPlayerList.Add(name);
        }


        private void stop1(string name)
        {
            if (mediaPlayerList.ContainsKey(name))
            {
                System.Windows.Media.MediaPlayer me = null;
                mediaPlayerList.TryGetValue(name, out me);
                if (me != null)
                {
                    // Volumes are restored directly here rather than through ReSetVolume, so they
                    // reset even while other play1 players are still open.
                    me.Close();
                    mediaPlayerList.Remove(name);
                    me = null;
                    GC.Collect(0);
                    VolumeSetUtil volumeSetUtils = new VolumeSetUtil();
                    volumeSetUtils.ReSetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);
                    CMediaPlayer.GetInstace(0).SetVolume(1);
                }
            }
        }

        /// <summary>
        /// Plays the task with this id, choosing the player by playClass. If play1 throws,
        /// playClass is switched to 1 and saved, so this call plays nothing and later calls,
        /// including after a restart, go to play2.
        /// </summary>
        public void play(string name)
        {
            try
            {
                if (elteNia.Properties.Settings.Default.playClass == 0)
                {
                    try
                    {
                        play1(name);
                    }
                    catch
                    {
                        elteNia.Properties.Settings.Default.playClass = 1;
                        elteNia.Properties.Settings.Default.Save();
                    }
                }
                else if (elteNia.Properties.Settings.Default.playClass == 1)
                {
                    play2(name);
                }
                else if (elteNia.Properties.Settings.Default.playClass == 2)
                {
                    play3(name);
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        private void play3(string name)
        {
            //定时任务内容
            TimerTask task = null;
            foreach (var item in _li)
            {
                if (name.Equals(item.id))
                {
                    task = item;
                    break;
                }
            }
            if (task == null)
            {
                return;
            }

            // This only queues the task. The 22-second timer or the end of the previous item
            // actually plays it, so playback can start up to 22 seconds after the job fires.
            praparePlayTimerTasks.Add(task);
        }



        /// <summary>
        /// Setting isHandStop before Stop makes the PlaybackStopped handler return without starting
        /// the next queued task.
        /// </summary>
        private void StopPlay()
        {
            isHandStop = true;
            if (waveOut != null)
            {
                waveOut.Stop();
                waveOut.Dispose();
                waveOut = null;
            }
        }
        private void StartPlay()
        {
            try
            {
                // Clearing the flag first lets a later natural end chain to the next task.
                isHandStop = false;
                if (praparePlayTimerTasks == null)
                {
                    return;
                }
                if (praparePlayTimerTasks.Count < 1)
                {
                    return;
                }
                // A task that is already playing is not interrupted, and the timer tries again 22
                // seconds later.
                if (waveOut != null && waveOut.PlaybackState == PlaybackState.Playing)
                {
                    return;
                }
                VolumeSetUtil volumeSetUtils = new VolumeSetUtil();
                // Applies the configured volumes for the length of the playback, and
                // Dd_PlaybackStopped restores them. The CMediaPlayer value is a fraction:
                // otherVolume 40 gives 0.4.
                volumeSetUtils.SetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CMediaPlayer.GetInstace(0).SetVolume(elteNia.Properties.Settings.Default.otherVolume / 100.00);
                }));


                TimerTask timerTask = praparePlayTimerTasks[0];
                if (waveOut == null)
                {
                    // The PlaybackStopped handler is attached only when a new WaveOut is created,
                    // so each instance gets it exactly once.
                    waveOut = new WaveOut();
                    waveOut.PlaybackStopped += Dd_PlaybackStopped;
                }
                waveOut.Volume = 1;
                MediaFoundationReader mediaFoundationReader = new MediaFoundationReader(timerTask.workId);
                waveOut.Init(mediaFoundationReader);
                waveOut.Play();

                praparePlayTimerTasks.RemoveAt(0);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Runs when the audio ends or StopPlay stops it. It restores volumes, then plays the next
        /// queued task unless the stop was manual, which chains queued tasks back to back instead
        /// of waiting for the timer.
        /// </summary>
        private void Dd_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                VolumeSetUtil volumeSetUtils = new VolumeSetUtil();
                volumeSetUtils.ReSetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CMediaPlayer.GetInstace(0).SetVolume(1);
                }));
                if (isHandStop)
                {
                    return;
                }
                if (praparePlayTimerTasks.Count > 0)
                {
                    StartPlay();
                }
            }
            catch
            {

            }

        }



        /// <summary>
        /// Plays the task through a WPF MediaPlayer. It loops when the task has no spacing: type
        /// "0" with hour and minute 0 loops until stop1 closes it, and type "2" with Interval 0
        /// loops until hour2:minute2.
        /// </summary>
        private void play1(string name)
        {
            //定时任务内容
            TimerTask task = null;
            foreach (var item in _li)
            {
                if (name.Equals(item.id))
                {
                    task = item;
                    break;
                }
            }
            if (task == null)
            {
                return;
            }

            bool isRepeat = false;
            //播放器1截止时间
            TimeOfDay EndTime = TimeOfDay.HourMinuteAndSecondOfDay(23, 59, 59);

            if ("0".Equals(task.type))
            {
                if (task.hour == 0 && task.minute == 0)
                {
                    isRepeat = true;
                }
            }
            if ("2".Equals(task.type))
            {
                if (task.Interval == 0)
                {
                    // Example: hour2 18 and minute2 0 end looping at the first end of the audio at
                    // or after 18:00:00.
                    EndTime = TimeOfDay.HourMinuteAndSecondOfDay(task.hour2, task.minute2, 0);
                    isRepeat = true;
                }
            }


            // MediaPlayer is a dispatcher object, so it is created and wired up on the
            // application's UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var player = new System.Windows.Media.MediaPlayer();
                player.Volume = 1;
                player.SpeedRatio = 1;
                player.Open(new Uri(task.workId));
                // Volumes are lowered only once the file has opened. This handler also starts
                // playback, since Open alone does not play.
                player.MediaOpened += (object sender, EventArgs e) =>
                {
                    VolumeSetUtil volumeSetUtils = new VolumeSetUtil();
                    volumeSetUtils.SetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);
                    CMediaPlayer.GetInstace(0).SetVolume(elteNia.Properties.Settings.Default.otherVolume / 100.00);
                    player.Play();
                };

                player.MediaEnded += (sender, e) =>
                {
                    if (isRepeat)
                    {
                        //播放时间
                        var thisTime = DateTime.Now;
                        TimeOfDay thestartTimeInstantOfDay = TimeOfDay.HourMinuteAndSecondOfDay(thisTime.Hour, thisTime.Minute, thisTime.Second);

                        if ("2".Equals(task.type))
                        {
                            // Before(EndTime) is false when the current time is at or after the
                            // end, e.g. 18:00:05 against 18:00:00, so the player is released
                            // instead of rewound.
                            if (!thestartTimeInstantOfDay.Before(EndTime))
                            {
                                player.Close();
                                mediaPlayerList.Remove(name);
                                player = null;
                                GC.Collect(0);
                                ReSetVolume();
                                return;
                            }

                        }
                        player.Position = TimeSpan.Zero;
                        player.Play();
                    }
                    else
                    {
                        player.Close();
                        mediaPlayerList.Remove(name);
                        player = null;
                        GC.Collect(0);
                        ReSetVolume();

                    }
                };

                // A file that cannot be opened or played releases the player the same way a normal
                // end does.
                player.MediaFailed += (sender, e) =>
                {
                    player.Close();
                    mediaPlayerList.Remove(name);
                    player = null;
                    GC.Collect(0);
                    ReSetVolume();
                };

                // Registering the player under the task id is what lets stop1 find and close it.
                if (!mediaPlayerList.ContainsKey(name))
                {
                    mediaPlayerList.Add(name, player);
                }
            }));
        }
        /// <summary>
        /// Restores system and CMediaPlayer volume only when no play1 player remains, so
        /// overlapping tasks keep the lowered volume until the last one ends.
        /// </summary>
        private void ReSetVolume()
        {
            if (mediaPlayerList.Count < 1)
            {
                VolumeSetUtil volumeSetUtils = new VolumeSetUtil();
                volumeSetUtils.ReSetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);
                CMediaPlayer.GetInstace(0).SetVolume(1);
            }
        }

        /// <summary>
        /// Plays the task's WAV with SoundPlayer.PlaySync on a pool thread while holding the static
        /// mutex, so overlapping tasks play one after another rather than together. Looping follows
        /// the same rules as play1, but a stop takes effect only between play-throughs.
        /// </summary>
        private void play2(string name)
        {
            TimerTask task = null;
            foreach (var item in _li)
            {
                if (name.Equals(item.id))
                {
                    task = item;
                    break;
                }
            }
            if (task == null)
            {
                return;
            }

            bool isRepeat = false;
            TimeOfDay EndTime = TimeOfDay.HourMinuteAndSecondOfDay(23, 59, 59);

            if ("0".Equals(task.type))
            {
                if (task.hour == 0 && task.minute == 0)
                {
                    isRepeat = true;
                }
            }
            if ("2".Equals(task.type))
            {
                if (task.Interval == 0)
                {
                    EndTime = TimeOfDay.HourMinuteAndSecondOfDay(task.hour2, task.minute2, 0);
                    isRepeat = true;
                }
            }
            Action myNewThreadInitiallizationDelegate = () =>
            {
                // Waiting here queues later calls behind the current playback, and the finally
                // releases the mutex even if playback throws.
                mutex.WaitOne();
                try
                {
                if (soundPlayer == null)
                {
                    //同一时间只能播放一份配音
                    soundPlayer = new SoundPlayer();
                }

                VolumeSetUtil volumeSetUtils = new VolumeSetUtil();
                volumeSetUtils.SetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CMediaPlayer.GetInstace(0).SetVolume(elteNia.Properties.Settings.Default.otherVolume / 100.00);
                }));

                // Setting the location under the mutex keeps one call from changing the file while
                // another call is playing it.
                soundPlayer.SoundLocation = task.workId;
                if (isRepeat)
                {
                    // Clears any stop request left from earlier, so it does not end this new loop
                    // at once.
                    soundPlayerList.Remove(name);
                    int dequeued;
                    do
                    {

                        // The shared queue holds one entry while PlaySync blocks, and the entry is
                        // taken off once the sound has finished.
                        Aliyun.OSS.Samples.Config.concurrentQueue.Enqueue(1);
                        soundPlayer.PlaySync();
                        dequeued = 0;
                        Aliyun.OSS.Samples.Config.concurrentQueue.TryDequeue(out dequeued);


                        //播放时间
                        var thisTime = DateTime.Now;
                        TimeOfDay thestartTimeInstantOfDay = TimeOfDay.HourMinuteAndSecondOfDay(thisTime.Hour, thisTime.Minute, thisTime.Second);

                        //退出循环的条件
                        if (soundPlayerList.Contains(name) || ("2".Equals(task.type) && !thestartTimeInstantOfDay.Before(EndTime)))
                        {
                            // Volumes are restored only when the loop ends, so they stay lowered
                            // between repetitions.
                            volumeSetUtils.ReSetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                CMediaPlayer.GetInstace(0).SetVolume(1);
                            }));
                            break;
                        }
                    }
                    while (true);

                }
                else
                {
                    // Same queue marking and blocking play as the loop, run once, followed by
                    // restoring the volumes.
                    Aliyun.OSS.Samples.Config.concurrentQueue.Enqueue(1);
                    soundPlayer.PlaySync();
                    int dequeued = 0;
                    Aliyun.OSS.Samples.Config.concurrentQueue.TryDequeue(out dequeued);
                    volumeSetUtils.ReSetVolume(elteNia.Properties.Settings.Default.appVolume, elteNia.Properties.Settings.Default.otherVolume);
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        CMediaPlayer.GetInstace(0).SetVolume(1);
                    }));
                }

                }
                finally
                {
                    mutex.ReleaseMutex();
                }


            };
            // BeginInvoke runs the delegate asynchronously on a pool thread, so play2 returns at
            // once while PlaySync blocks that thread.
            myNewThreadInitiallizationDelegate.BeginInvoke(null, null);
        }


        private void SoundPlayer_LoadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            Console.WriteLine("SoundPlayer_LoadCompleted");
        }

        private void SoundPlayer_SoundLocationChanged(object sender, EventArgs e)
        {
            Console.WriteLine("SoundPlayer_SoundLocationChanged");
        }

        private void SoundPlayer_StreamChanged(object sender, EventArgs e)
        {
            Console.WriteLine("SoundPlayer_StreamChanged");
        }



        private void MediaPlaer_MediaOpened(object sender, EventArgs e)
        {
            Console.WriteLine("mmmm");
        }
        private void MediaPlaer_MediaEnded(object sender, EventArgs e, string workid)
        {
            Console.WriteLine("mmmeeeeem" + workid);
        }







        /// <summary>
        /// 给datagrid的每个row分配一个序号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row shows 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void addBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void editBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void RadioButton_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        ///     新增定时任务
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ZenvaLio.windows.AddTaskWindow window = new ZenvaLio.windows.AddTaskWindow();
            // ShowDialog blocks until the dialog closes, and this method reads nothing back from
            // it.
            window.ShowDialog();
        }

        /// <summary>
        ///     主机修改定时任务
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TimerTask obj = this.dataGrid.SelectedItem as TimerTask;
                // Machines without App.isCanOffLine may not edit isMulti tasks, matching the
                // delete rule.
                if (!App.isCanOffLine && obj.isMulti == 1)
                {
                    MessageBox.Show("该任务为总部任务，您无权修改.");
                    return;
                }
                // The editor receives the audio path, the id, whether the task is isMulti, and its
                // groups.
                ZenvaLio.windows.AddTimerWindow window = new ZenvaLio.windows.AddTimerWindow( obj.workId, obj.id, obj.isMulti == 1,obj.groups);
                window.ShowDialog();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Stops the selected task's current playback without removing its job, then saves the
        /// list. playClass 1 is refused with a message; in that mode a stop could only act between
        /// play-throughs in play2.
        /// </summary>
        private void stopHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (elteNia.Properties.Settings.Default.playClass == 1)
                {
                    MessageBox.Show("该播放方式下，不可暂停");
                    return;
                }
                TimerTask obj = this.dataGrid.SelectedItem as TimerTask;
                if (obj == null)
                {
                    MessageBox.Show("请先选择要停止的列");
                    return;
                }
                foreach (var item in _li)
                {
                    if (item.id.Equals(obj.id))
                    {
                        // Under playClass 2 this stops whatever is playing, not only the selected
                        // task, since stop3 ignores the id.
                        stop(obj.id);
                        break;
                    }
                }
                this.dataGrid.Items.Refresh();
                var dd = JsonConvert.SerializeObject(_li);
                TxtUtil.Write(Path.Combine(Config.commonApplicationData, "timer\\task.txt"), dd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
