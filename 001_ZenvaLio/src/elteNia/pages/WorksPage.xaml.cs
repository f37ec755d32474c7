/*
 * Lists saved works from the SQLite "works" table in a data grid, filtered by the type combo box,
 * and runs actions on the selected row. Most actions fall back to the first row when nothing is
 * selected; delete instead asks for a selection. Search rebuilds the bound collection from the
 * database, and delete removes from both the table and that collection. Sharing and background
 * changes first require registration, a version other than "标准版", and a successful online
 * verification. Every handler swallows its exceptions, so a failure simply ends the action without
 * a message.
 */
using NAudio.Lame;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using elteNia.Properties;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;

namespace elteNia.pages
{
    /// <summary>
    /// WorksPage.xaml 的交互逻辑
    /// </summary>
    public partial class WorksPage : Page
    {
        /// <summary>
        /// Rebuilt by each Search and bound to the grid; as an ObservableCollection, removing an
        /// item updates the grid at once.
        /// </summary>
        private ObservableCollection<Works> _li;
        public WorksPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the work's file through the shell, which uses the application associated with its
        /// extension.
        /// </summary>
        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works works = this.dataGrid.SelectedItem as Works;
                // Selecting index 0 picks the first row; if the grid is empty, SelectedItem stays
                // null and the message below is shown.
                if (works == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    works = (Works)this.dataGrid.SelectedItem;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                Process.Start(works.FileName);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Produces a shareable link for the work, uploading an mp3 copy the first time and reusing
        /// the stored key afterwards.
        /// </summary>
        private void ToPhoneBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Settings.Default.isRegistered)
                {
                    MessageBox.Show("未注册");
                    return;
                }
                if ("标准版".Equals(Settings.Default.Version))
                {
                    MessageBox.Show("标准版不能使用该功能");
                    return;
                }
                // The verification response must contain "success"; any other reply is treated as
                // logged out.
                if (Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
                Works works = this.dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    works = (Works)this.dataGrid.SelectedItem;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                string key = works.OssKey;
                // A blank key means nothing has been uploaded yet. An mp3 is encoded next to the
                // wav at 128 kbps ABR, or an existing one is reused, then uploaded.
                if (string.IsNullOrWhiteSpace(key))
                {
                    string mp3FileName = works.FileName.Replace(".wav", ".mp3");
                    if (!File.Exists(mp3FileName))
                    {
                        using (var reader = new AudioFileReader(works.FileName))
                        {
                            using (var wri = new LameMP3FileWriter(mp3FileName, reader.WaveFormat, LAMEPreset.ABR_128))
                            {
                                reader.CopyTo(wri);
                            }
                        }
                    }
                    key = uploadMixResultFile(mp3FileName);
                    // A null upload result is stored as an empty string, so the next click takes
                    // the blank-key path and retries the upload.
                    SqLiteFactory.GetInstance().UpdateValues("works", new string[] { "oss_key" }, new string[] { key ?? "" }, "id", works.FileName, "=");
                    works.OssKey = key;
                }
                // The link is a fixed share page with the storage key as its query string.
                string url = "https://share.example/share.html?" + key;
                Clipboard.SetText(url);
                if (MessageBox.Show("音频连接已复制，是否查看连接？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Process.Start(url);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the work's voice, volume, speed, pitch, background music and text in one message
        /// box.
        /// </summary>
        private void DetailBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works works = this.dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    works = (Works)this.dataGrid.SelectedItem;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                // A voice or background that is not found resolves to null, which prints as empty
                // text in the message.
                object voiceName = getVoiceName(works.Voice_name);
                object bgName = getBgMusic(works.Bg_music);
                MessageBox.Show($"发音人:{voiceName}，音量:{works.Volume}，语速:{works.Speed}，语调:{works.Pitch}" +
                    $"\n\r背景音乐:{bgName}，音量1:{works.BgVolume1}，音量2:{works.BgVolume2}" +
                    $"\n\r内容：\n\r{works.Ptext}");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reverse of the voice-id lookup: matches the first column and returns the second column,
        /// or null if there is no match.
        /// </summary>
        private object getVoiceName(string voice_name)
        {
            for (int i = 0; i < App.fyr.GetLength(0); i++)
            {
                if (voice_name.Equals(App.fyr[i, 0]))
                {
                    return App.fyr[i, 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the third column and returns the first; otherwise it falls back to the file-name
        /// part of the path. For example, "D:\music\song.mp3" gives "song.mp3", and a value with no
        /// separator is returned whole.
        /// </summary>
        private object getBgMusic(string bg_music)
        {
            for (int i = 0; i < App.bg.GetLength(0); i++)
            {
                if (bg_music.Equals(App.bg[i, 2]))
                {
                    return App.bg[i, 0];
                }
            }
            var ss = bg_music.LastIndexOf("\\");
            // A forward slash is used only when there is no backslash, so "a/b\c" gives "c".
            if (ss < 0) ss = bg_music.LastIndexOf("/");
            if (ss > -1)
            {
                return bg_music.Substring(ss + 1);
            }
            return bg_music;
        }

        /// <summary>
        /// Passes the work's Detail through PageLoadParameter for whichever page reads
        /// WorksPageParameter next.
        /// </summary>
        private void ChangeBgMusicBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Settings.Default.isRegistered)
                {
                    MessageBox.Show("未注册");
                    return;
                }
                if ("标准版".Equals(Settings.Default.Version))
                {
                    MessageBox.Show("标准版不能使用该功能");
                    return;
                }
                if (Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
                Works works = this.dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    works = (Works)this.dataGrid.SelectedItem;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                Window.GetWindow(this);
                PageLoadParameter.WorksPageParameter = works.Detail;

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Unlike the other actions, this one does not fall back to the first row; an explicit
        /// selection is required.
        /// </summary>
        private void DelBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works works = this.dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    MessageBox.Show("请先选择要删除的列");
                    return;
                }
                foreach (Works temp in this._li)
                {
                    if (temp.Equals(works))
                    {
                        // The id is the file name, written as a quoted SQL literal with single
                        // quotes doubled, so "it's.wav" becomes 'it''s.wav'.
                        SqLiteFactory.GetInstance().DeleteValuesAND("works", new string[] { "id" }, new string[] { "'" + (works.FileName ?? "").Replace("'", "''") + "'" }, new string[] { "=" });
                        this._li.Remove(works);
                        // The loop stops right after Remove, because continuing a foreach over a
                        // modified collection would throw.
                        break;
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds the three filter choices and selects "--全部--" by default. If WorksPageParameter
        /// matches a choice's text, that choice is selected instead, and the parameter is cleared
        /// so it applies only once.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var li = new List<ComboBoxItem>();
            var allItem = new ComboBoxItem();
            allItem.Content = "--全部--";
            li.Add(allItem);
            var machineItem = new ComboBoxItem();
            machineItem.Content = "机器合成";
            li.Add(machineItem);
            var realPersonItem = new ComboBoxItem();
            realPersonItem.Content = "真人合成";
            li.Add(realPersonItem);
            this.TypeComboBox.ItemsSource = li;
            this.TypeComboBox.SelectedItem = allItem;
            foreach (var temp in li)
            {
                if (temp.Content.ToString().Equals(PageLoadParameter.WorksPageParameter))
                {
                    this.TypeComboBox.SelectedItem = temp;
                    PageLoadParameter.WorksPageParameter = null;
                }
            }

            Search();
        }

        /// <summary>
        /// Reloads the grid from the database for the chosen filter, newest first. "--全部--" lists
        /// every row whose type is not 'dub'; any other choice lists rows whose type equals that
        /// text exactly.
        /// </summary>
        private void Search()
        {
            try
            {
                string type = (this.TypeComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                SQLiteDataReader sr = null;
                string[] columns = new string[] {
                        "id","title","type","create_time","status","oss_key",  "voice_name","speed","volume","pitch","rdn","ptext","bg_music","detail","bg_volume1","bg_volume2"
                    };
                if ("--全部--".Equals(type))
                {
                    sr = SqLiteFactory.GetInstance().ReadTable("works",
                      columns,
                      new string[] { "type" },
                    new string[] { "!=" },
                      new string[] { "'dub'" }, "order by create_time desc");
                }
                else
                {
                    sr = SqLiteFactory.GetInstance().ReadTable("works",
                      columns,
                      new string[] { "type" },
                    new string[] { "=" },
                      new string[] { "'" + type + "'" }, "order by create_time desc");
                }
                // A fresh collection replaces the old one only if the query succeeds; on an
                // exception, the grid keeps its previous source.
                _li = new ObservableCollection<Works>();
                while (sr.Read())
                {
                    string id = sr.GetString(sr.GetOrdinal("id"));
                    string title = sr.GetString(sr.GetOrdinal("title"));
                    type = sr.GetString(sr.GetOrdinal("type"));
                    string create_time = sr.GetString(sr.GetOrdinal("create_time"));
                    string status = sr.GetString(sr.GetOrdinal("status"));
                    string oss_key = sr.GetString(sr.GetOrdinal("oss_key"));
                    Works tempWork = new Works();
                    // The id column holds the audio file path, which Play, Export and Delete all
                    // use.
                    tempWork.FileName = id;
                    tempWork.Title = title;
                    tempWork.Type = type;
                    tempWork.Create_time = create_time;
                    tempWork.Status = status;
                    tempWork.OssKey = oss_key;
                    tempWork.Voice_name = sr.GetString(sr.GetOrdinal("voice_name"));
                    tempWork.Volume = sr.GetInt32(sr.GetOrdinal("volume"));
                    tempWork.Speed = sr.GetInt32(sr.GetOrdinal("speed"));
                    tempWork.Pitch = sr.GetInt32(sr.GetOrdinal("pitch"));
                    // bg_music is read through the indexer with "as string", so a NULL value
                    // becomes "". The columns read with GetString must hold text, or the whole
                    // load fails.
                    tempWork.Bg_music = sr["bg_music"] as string ?? "";
                    tempWork.Ptext = sr.GetString(sr.GetOrdinal("ptext"));
                    tempWork.BgVolume1 = sr.GetInt32(sr.GetOrdinal("bg_volume1"));
                    tempWork.BgVolume2 = sr.GetInt32(sr.GetOrdinal("bg_volume2"));
                    tempWork.Detail = sr.GetString(sr.GetOrdinal("detail"));

                    this._li.Add(tempWork);
                }
                this.dataGrid.ItemsSource = _li;

            }
            catch
            {

            }

        }

        private void TypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Search();
        }

        /// <summary>
        /// Uploads the file to the configured dub bucket through the OSS sample helper and returns
        /// the storage key used in share links.
        /// </summary>
        private string uploadMixResultFile(string fileName)
        {
            return Aliyun.OSS.Samples.PutObjectSample.PutObjectWithHeader(Aliyun.OSS.Samples.Config.dubBucketName, fileName);
        }

        /// <summary>
        /// Saves a copy of the work as wav or mp3 at a location the user picks.
        /// </summary>
        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works works = this.dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    works = (Works)this.dataGrid.SelectedItem;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }

                // The source is the selected work's audio file; the working directory is captured
                // before the dialog runs.
                var dirName = Environment.CurrentDirectory;
                var srcFile = works.FileName;

                string fileName = FileDialogUtil.SelectSaveFile("", "mp3文件|*.mp3|wav文件|*.wav");
                Environment.CurrentDirectory = dirName;//避免弹窗修改的路径
                if (string.IsNullOrEmpty(fileName))
                {
                    return;
                }
                // The check is case-sensitive, so ".WAV" goes down the mp3 branch. The dialog has
                // already confirmed overwriting an existing target.
                if (fileName.EndsWith(".wav"))
                {
                    // A wav target is a plain byte copy of the source, overwriting any existing
                    // file.
                    File.Copy(srcFile, fileName, true);
                }
                else
                {
                    // On OS major version 6 or later, the wav is encoded with LAME at a bitrate of
                    // 32; older systems go through FFmpegUtil.Convert instead.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        using (var reader = new WaveFileReader(srcFile))
                        {
                            using (var wri = new LameMP3FileWriter(fileName, reader.WaveFormat, 32))
                            {
                                reader.CopyTo(wri);
                            }
                        }
                    }
                    else
                    {
                        FFmpegUtil.Convert(srcFile, fileName, 16000, 16, 1, true);
                    }
                }
                // Shown only when the copy or conversion finished without an exception.
                MessageBox.Show("导出完成");
            }
            catch (Exception)
            {

            }
        }
    }
}
