/*
 * Turns a batch of chosen .txt, .doc and .docx files into speech audio, one WAV per file.
 * addFileBtn_Click fills _li with Works rows. transformBtn_Click checks registration and version,
 * reads the voice and background choices into voiceName and bgMusic on the UI thread, and then
 * runs doDub on a thread-pool thread. doDub walks a copy of _li and calls doDubOne for each item;
 * each call reads the text, synthesizes it, mixes or joins the audio, and copies the result next
 * to the source file. Worker code reaches the UI only through showMsg and ChangeUI, which post to
 * the Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elteNia.util;

namespace elteNia.pages
{
    using Microsoft.Win32;
    using NAudio.Wave;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Documents;
    using elteNia.business;
    using elteNia.model;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    /// <summary>
    /// 批量合成
    /// </summary>
    public partial class BatchPage : Page
    {
        /// <summary>
        /// 记录要转换的文章列表
        /// </summary>
        ObservableCollection<Works> _li;

        /// <summary>
        /// Both values are captured on the UI thread before the worker starts, so doDubOne never
        /// touches the combo boxes. bgMusic is either the sentinel "wbjyy" or a background audio
        /// path.
        /// </summary>
        string voiceName;
        string bgMusic;

        public BatchPage()
        {
            InitializeComponent();
          
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addFileBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] arr = CommonTools.chooseFile("可选文件|*.doc;*.docx;*.txt;", true);
                // Each click replaces the whole list rather than adding to it, so files chosen in
                // an earlier click are dropped.
                _li = new ObservableCollection<Works>();
                foreach (string item in arr)
                {
                    Works w = new Works();
                    w.FileName = item;
                    // GetExtension keeps the leading dot, for example ".docx", which getContent
                    // matches with EndsWith.
                    w.Type = Path.GetExtension(item);
                    w.Status = "新添加";
                    _li.Add(w);
                }
                dataGrid.ItemsSource = _li;
            }
            catch (Exception ex)
            {
                msgLabel.Content = ex.Message;
            }
        }

        /// <summary>
        /// 设置音量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void setBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 开始转换
        /// </summary>
        private void transformBtn_Click(object sender, RoutedEventArgs e)
        {
            // There are three gates in order: not registered, the 标准版 version, and a failed server
            // check. The server check only runs when the first two pass.
            if (!Properties.Settings.Default.isRegistered)
            {
                MessageBox.Show("未注册用户不支持批量合成");
                return;
            }
            if ("标准版".Equals(Properties.Settings.Default.Version))
            {
                MessageBox.Show("标准版暂不支持批量合成");
                return;
            }
            if (Properties.Settings.Default.isRegistered && (OperateHttpWeb.Verification().IndexOf("success") == -1))
            {
                MessageBox.Show("您已经退出登录，请重新注册");
                return;
            }

            msgLabel.Content = "正在合成...长时间不出结果请点击这里";
            addFileBtn.IsEnabled = false;
            transformBtn.IsEnabled = false;           
            // DataContext holds the value strings assigned in Page_Loaded or Hyperlink_Click, not
            // the display text.
            voiceName = ((ComboBoxItem)fyrComBox.SelectedItem).DataContext.ToString();
            bgMusic = ((ComboBoxItem)bgMusicComBox.SelectedItem).DataContext.ToString();           
            // Calling BeginInvoke on a delegate runs it on a thread-pool thread, so the UI stays
            // responsive while doDub runs. The inner Dispatcher call turns the buttons back on
            // when it finishes.
            new Action(()=> {
                //启动一个线程去做
                doDub();
                //合成完成，按钮设回可用
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    addFileBtn.IsEnabled = true;
                    transformBtn.IsEnabled = true;
                    // TryNum is incremented once per batch, not once per file, and is saved to
                    // user settings.
                    Properties.Settings.Default.TryNum++;
                    Properties.Settings.Default.Save();                    
                }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
                //结束
            }).BeginInvoke(null,null);
            
        }

        private void doDub()
        {
            try
            {
                //显示开始
                this.showMsg("开始...");
                // Iterating over a snapshot means deleteHLink_Click can remove rows from _li on
                // the UI thread without breaking this loop. If no files were ever added, _li is
                // null; the constructor then throws, and the catch shows the message.
                foreach (Works w in new List<Works>(_li))
                {
                   
                    doDubOne(w);
                }
                //结束
                this.showMsg("结束");
            }
            catch (Exception ex)
            {
                // 显示错误
                this.showMsg(ex.Message);
            }
                
        }

        /// <summary>
        /// 处理单条文章
        /// </summary>
        private void doDubOne(Works w)
        {
            // Each item has its own try, so a failure writes the error text into that row's Status
            // and the batch moves on to the next file.
            try
            {
                string content = getContent(w);

                KDXFText2SoundParamter k = new KDXFText2SoundParamter();
                k.Pitch = 50;
                k.Rdn = 2;
                k.Speed = 50;
                k.Sample_rate = 16000;//16000采样率
                k.Text_encoding = "gb2312";
                k.Voice_name = voiceName;
                k.Volume = 100;
                // This fixed name is the main input handed to the mixer, so every item reuses the
                // same file.
                string wavFileName = "tts_sample.wav";



                k.Ptext = content;

                Text2Sound t = new Text2Sound();
                k.setAllPart(k.getAllPart());

                showMsg( w.FileName+"开始合成...");
                w.Status = "合成中...";
                ChangeUI();
                t.DoText2Sound(k);
                showMsg(w.FileName + "干音完成...");

                //开始背景音乐

                MixProperties mainMixProperties = new MixProperties();
                mainMixProperties.FileName = wavFileName;
                mainMixProperties.Volume = 100;

                MixProperties otherMixProperties = new MixProperties();
                bool IsAdd = true;
                otherMixProperties.FileName = null;
                // "wbjyy" comes from the "--无背景音乐--" entry. It keeps IsAdd true, meaning parts are
                // only joined. Any other value sets IsAdd false and uses bgMusic as the background
                // file.
                if (bgMusic.Equals("wbjyy"))
                {
                    w.Status = "拼接...";
                    ChangeUI();
                }
                else
                {
                    w.Status = "加背景音乐...";
                    ChangeUI();
                    IsAdd = false;
                    otherMixProperties.FileName = bgMusic;
                }
                otherMixProperties.Volume = 40;
                otherMixProperties.Volume2 = 40;

                MixSoundAndBackground m = new MixSoundAndBackground(mainMixProperties, otherMixProperties);
                // A major version of 6 or higher means Windows Vista or later and uses doMix.
                // Older systems use doMix4XP.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    m.doMix(k.getAllPart(), IsAdd, false);
                    
                }
                else
                {
                    m.doMix4XP(k.getAllPart(), IsAdd, false);
                }
                if (!IsAdd)
                {
                    showMsg(w.FileName + "添加背景音乐完成...");
                    
                }
                else
                {
                    showMsg(w.FileName + "拼接完成...");
                }

                w.Status = "导出...";
                ChangeUI();

                //这里重新输出
                //首先拷贝到新文件
                string sourceFileName = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "out.wav");
                // For example, C:\a\b.txt gives C:\a\b.txt-合成结果.wav. An existing result is deleted
                // first because File.Copy without the overwrite flag throws when the target
                // exists.
                string newFile = w.FileName + "-合成结果.wav";
                if (File.Exists(newFile))
                {
                    File.Delete(newFile);
                }
                if (newFile.EndsWith(".wav"))
                {
                    File.Copy(sourceFileName, newFile);
                }
                showMsg(w.FileName + "制作完成");
                w.Status = "完成";
                ChangeUI();

            }
            catch (Exception ex)
            {
                w.Status = ex.Message;
                ChangeUI();
                showMsg(ex.Message);
            }
        }

        private string getContent(Works w)
        {           
            // The extension is lowercased first, so ".TXT" and ".DocX" also match. Any other
            // extension returns null.
            if (w.Type.ToLower().EndsWith(".txt"))
            {
                return TxtUtil.TxtRead(w.FileName);
            }
            else if (w.Type.ToLower().EndsWith(".doc") || w.Type.ToLower().EndsWith(".docx"))
            {
                return WordUtil.WordRead(w.FileName);
            }
            return null;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            List<ComboBoxItem> li1 = new List<ComboBoxItem>();
            // Length on a two-dimensional array counts every element, so dividing by the column
            // count gives the number of rows; for example, a 4×2 array has Length 8, which gives 4
            // rows. Column 1 is shown to the user and column 0 becomes voiceName.
            int len = App.fyrBatch.Length / 2;
            for (int i = 0; i < len; i++)
            {
                ComboBoxItem c1 = new ComboBoxItem();

                c1.Content = App.fyrBatch[i, 1];
                c1.DataContext = App.fyrBatch[i, 0];
                li1.Add(c1);

            }
            fyrComBox.ItemsSource = li1;
            if (li1.Count > 0)
            {
                fyrComBox.SelectedIndex = 0;
            }

            // The "no background" entry always comes first, so index 0 means no background music.
            List<ComboBoxItem> li2 = new List<ComboBoxItem>();
            ComboBoxItem c = new ComboBoxItem();
            c.Content = "--无背景音乐--";
            c.DataContext = "wbjyy";
            li2.Add(c);

            // App.bg has three columns: column 0 is the display text and column 2 is the value
            // stored in DataContext.
            len = App.bg.Length / 3;
            for (int i = 0; i < len; i++)
            {
                ComboBoxItem c1 = new ComboBoxItem();

                c1.Content = App.bg[i, 0];
                c1.DataContext = App.bg[i, 2];
                li2.Add(c1);

            }
            bgMusicComBox.ItemsSource = li2;
            if (li2.Count > 0)
            {
                bgMusicComBox.SelectedIndex = 0;
            }
        }
        private void showMsg(string msg)
        {
            // Posting through the Dispatcher lets worker threads call this method. Messages posted
            // at the same priority run in the order they were posted.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.msgLabel.Content = msg;

                // This particular error text also opens a help page in the default browser.
                // Failures to start the browser are ignored.
                if (msg.StartsWith("Wrong Local header signature"))
                {
                    System.Windows.MessageBox.Show(msg);
                    try
                    {
                        Process.Start("https://help.dubbing.example/helpDub.html?Wrong Local header signature");
                    }
                    catch
                    {
                        // ignored
                    }
                }

            }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
        }
            
            //更改UI

        private void ChangeUI(string msg = null)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Clearing and then reassigning ItemsSource makes the grid rebuild its rows, so
                // Status values changed on the worker thread appear. A non-blank msg is also shown
                // in the label.
                this.dataGrid.ItemsSource = null;
                this.dataGrid.ItemsSource = _li;
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    msgLabel.Content = msg;
                }
            }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
        }


        private void palyHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If no row is selected, the first row is selected and used. If the grid is empty,
                // w stays null.
                Works w = this.dataGrid.SelectedItem as Works;
                if (w == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    w = (Works)this.dataGrid.SelectedItem;
                }
                if (w == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                string path = w.FileName + "-合成结果.wav";
                if (!File.Exists(path))
                {
                    MessageBox.Show("合成结果不存在");
                    return;
                }
                // Passing the WAV path opens it with whatever program is associated with that file
                // type.
                Process.Start(path);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

         

        }

        private void openHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works w = this.dataGrid.SelectedItem as Works;
                if (w == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    w = (Works)this.dataGrid.SelectedItem;
                }
                if (w == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                string path = w.FileName + "-合成结果.wav";
                if (!File.Exists(path))
                {
                    MessageBox.Show("合成结果不存在");
                    return;
                }
                ProcessStartInfo Info = new ProcessStartInfo("Explorer.exe");
                // The /select switch opens the folder with the result file highlighted.
                Info.Arguments = " /select,\"" + path + "\"";
                Process.Start(Info);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void deleteHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works w = this.dataGrid.SelectedItem as Works;
                if (w == null)
                {
                    MessageBox.Show("请先选择要删除的列");
                    return;
                }
                // The break is needed because removing from an ObservableCollection in the middle
                // of a foreach would make the next step of the loop throw.
                foreach (var item in _li)
                {
                    if (item.Equals(w))
                    {
                        _li.Remove(w);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        
        private bool TryOpenInputFile(string file)
        {
            bool success = false;
            try
            {
                // On Vista or later, a file counts as valid only if NAudio's MediaFoundationReader
                // can open it; the reader is disposed straight away. On older systems every file
                // is accepted.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    using (var reader = new MediaFoundationReader(file))
                    {
                        success = true;
                    }                    
                }
                else
                {
                    success = true;
                }               
            }
            catch (Exception e)
            {                
                MessageBox.Show(String.Format("Not a supported input file ({0})", e.Message));
            }
            return success;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!Properties.Settings.Default.isRegistered)
            {
                MessageBox.Show("未注册用户不能自定义背景音乐");
                return;
            }
            // The current directory is saved because the open-file dialog can change it, and it is
            // restored on both exit paths.
            string dir = System.Environment.CurrentDirectory;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "音频文件(*.mp3;*.wav;*.wma)|*.mp3;*.wav;*.wma;";
            if (dialog.ShowDialog() == false || TryOpenInputFile(dialog.FileName) == false)
            {
                Environment.CurrentDirectory = dir;
                return;
            }
            //物理拷贝
            Directory.CreateDirectory(dir + "\\other");
            // Full paths are compared ignoring case, so a file already in the other folder is not
            // copied onto itself.
            if (!dialog.FileName.Equals(Path.GetFullPath(dir + "\\other\\" + dialog.SafeFileName), StringComparison.OrdinalIgnoreCase))
                File.Copy(dialog.FileName, dir + "\\other\\" + dialog.SafeFileName, true);
            //下拉框加一项
            List<ComboBoxItem> li2 = new List<ComboBoxItem>();
            ComboBoxItem c = new ComboBoxItem();
            c.Content = "--无背景音乐--";
            c.DataContext = "wbjyy";
            li2.Add(c);

            int len = App.bg.Length / 3;
            for (int i = 0; i < len; i++)
            {
                ComboBoxItem c1 = new ComboBoxItem();

                c1.Content = App.bg[i, 0];
                c1.DataContext = App.bg[i, 2];
                li2.Add(c1);

            }
            ComboBoxItem c2 = new ComboBoxItem();
            c2.Content = dialog.SafeFileName;
            c2.DataContext = dir + "\\other\\" + dialog.SafeFileName;
            li2.Add(c2);


            bgMusicComBox.ItemsSource = li2;
            bgMusicComBox.SelectedItem = c2;

            Environment.CurrentDirectory = dir;
        }
    }
}
