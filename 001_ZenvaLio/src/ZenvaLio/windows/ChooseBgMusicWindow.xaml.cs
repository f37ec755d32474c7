/*
 * Drives a WPF dialog for choosing background music. On load, InitBgType builds a row of category
 * radio buttons from the subfolders of the program's relative "bg" folder, plus the data folder's
 * "bg" subfolders, plus any extra folders listed in LocalMusicDir.txt. Checking a radio button
 * stores its path in bgType_ and runs QueryBtn_Click, which fills the grid with mp3 and wav files
 * filtered by keyWords. Import, delete and preview handlers all work on that selection. OK packs
 * the checked files and slider values into bgMusic and sets DialogResult.
 */
using Aliyun.OSS.Samples;
using NAudio.Wave;
using ZenvaLio.model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using elteNia.util;

namespace ZenvaLio.windows
{
    /// <summary>
    /// ChooseBgMusicWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChooseBgMusicWindow : Window
    {


        /// <summary>
        /// Preview player for the currently playing file, or null when nothing is playing; each
        /// play or stop drops the old instance.
        /// </summary>
        MediaPlayer mediaPlaer;
        /// <summary>
        /// Full path of the category folder behind the checked radio button; QueryBtn_Click,
        /// ZDYBtn_Click and SCYYBBtn_Click all read it.
        /// </summary>
        string bgType_;
        /// <summary>
        /// Listing shown in the grid. It is rebuilt by every query and used as the grid's
        /// ItemsSource, so removing an item here removes its row.
        /// </summary>
        ObservableCollection<FileInfo> _li;
        /// <summary>
        /// Filter text copied from the search box on each keystroke; it applies only at the next
        /// query.
        /// </summary>
        string keyWords;

        /// <summary>
        /// The optional title replaces the one set in XAML only when it has visible characters.
        /// </summary>
        public ChooseBgMusicWindow(string title = null)
        {
            InitializeComponent();

            if (!string.IsNullOrWhiteSpace(title) )
            {
                Title = title;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The category panel is built here rather than in the constructor, once the window has
            // loaded.
            InitBgType();
        }
        /// <summary>
        /// Rebuilds the whole category panel and its trailing controls. Other handlers call it
        /// again after changing the folder list, so it clears the panel first to avoid duplicates.
        /// </summary>
        private void InitBgType()
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo("bg");
                if (!directoryInfo.Exists)
                {
                    // If the relative "bg" folder is missing, the panel stays empty and no
                    // category gets selected.
                    return;
                }
                BgTypeWrapPanel.Children.Clear();
                DirectoryInfo[] directoryInfos1 = directoryInfo.GetDirectories();

                // The second source is the "bg" folder under the shared data folder, where
                // ZDYBtn_Click copies imported files.
                DirectoryInfo directoryInfo2 = new DirectoryInfo(Path.Combine(Config.commonApplicationData, "bg"));
                DirectoryInfo[] directoryInfos2 = directoryInfo2.GetDirectories();


                // Keeps only data-folder categories whose name is not already a program-folder
                // category. Equals here is case-sensitive.
                ArrayList directoryInfos2Li = new ArrayList();
                foreach (var item in directoryInfos2)
                {
                    bool isWu = false;
                    foreach (var item1 in directoryInfos1)
                    {
                        if (item.Name.Equals(item1.Name))
                        {
                            isWu = true;
                            break;
                        }
                    }
                    if (!isWu)
                    {
                        directoryInfos2Li.Add(item);
                    }
                }

                // Program-folder categories come first, then the new data-folder ones. Example:
                // program bg has A and B, data bg has B and C, so the panel shows A, B, C.
                DirectoryInfo[] directoryInfos = new DirectoryInfo[directoryInfos1.Length + directoryInfos2Li.Count];
                Array.Copy(directoryInfos1, 0, directoryInfos, 0, directoryInfos1.Length);
                Array.Copy(directoryInfos2Li.ToArray(), 0, directoryInfos, directoryInfos1.Length, directoryInfos2Li.Count);




                for (int i = 0; i < directoryInfos.Length; i++)
                {
                    var item = directoryInfos[i];

                    RadioButton rb = new RadioButton();
                    rb.GroupName = "bgType";
                    rb.Checked += Rb_Checked;
                    rb.VerticalAlignment = VerticalAlignment.Center;
                    rb.Content = item.Name;
                    // DataContext carries the full path; Rb_Checked reads it into bgType_.
                    rb.DataContext = item.FullName;
                    BgTypeWrapPanel.Children.Add(rb);

                    // The handler is attached before IsChecked is set, so checking the first
                    // button fires Rb_Checked and loads its files at once.
                    if (i == 0)
                    {
                        rb.IsChecked = true;
                    }
                }

                // Each non-blank line of LocalMusicDir.txt adds one more category, unchecked,
                // after the folder-based ones.
                string localMusicDir_txt = Path.Combine(Config.commonApplicationData, "LocalMusicDir.txt");
                if (File.Exists(localMusicDir_txt))
                {
                    var localMusicDir_lines = File.ReadAllLines(localMusicDir_txt);
                    foreach (var item in localMusicDir_lines)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {

                            var item_1 = new DirectoryInfo(item);
                            RadioButton rb = new RadioButton();
                            rb.GroupName = "bgType";
                            rb.Checked += Rb_Checked;
                            rb.VerticalAlignment = VerticalAlignment.Center;
                            rb.Content = item_1.Name;
                            rb.DataContext = item_1.FullName;
                            BgTypeWrapPanel.Children.Add(rb);
                        }

                    }

                }





                // Search box; it only updates keyWords, and the query button applies the filter.
                TextBox tb = new TextBox();
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.TextChanged += Tb_TextChanged;
                tb.Width = 76;
                BgTypeWrapPanel.Children.Add(tb);


                // Fixed-width empty text blocks act as spacers between the buttons in the wrap
                // panel.
                var _txtb = new TextBlock();
                _txtb.Width = 10;
                BgTypeWrapPanel.Children.Add(_txtb);


                Button btn1 = new Button();
                btn1.Content = "查询";
                btn1.VerticalAlignment = VerticalAlignment.Center;
                btn1.Width = 76;
                btn1.Click += QueryBtn_Click;
                BgTypeWrapPanel.Children.Add(btn1);


                var _txtb2 = new TextBlock();
                _txtb2.Width = 10;
                BgTypeWrapPanel.Children.Add(_txtb2);


                Button btn = new Button();
                btn.Content = "导入文件";
                btn.VerticalAlignment = VerticalAlignment.Center;
                btn.Width = 76;
                btn.Click += ZDYBtn_Click;
                BgTypeWrapPanel.Children.Add(btn);


                var _txtb1 = new TextBlock();
                _txtb1.Width = 10;
                BgTypeWrapPanel.Children.Add(_txtb1);

                Button btn2 = new Button();
                btn2.Content = "导入文件夹";
                btn2.VerticalAlignment = VerticalAlignment.Center;
                btn2.Width = 96;
                btn2.Click += DRYYBBtn_Click;
                BgTypeWrapPanel.Children.Add(btn2);



                Button btn3 = new Button();
                btn3.Content = "删除文件夹";
                btn3.VerticalAlignment = VerticalAlignment.Center;
                btn3.Width = 96;
                btn3.Click += SCYYBBtn_Click;
                BgTypeWrapPanel.Children.Add(btn3);



            }
            catch (Exception ex)
            {
                // Any failure while building the panel is shown in a message box, leaving whatever
                // children were already added.
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Lets the user pick a folder, adds it to LocalMusicDir.txt through
        /// TxtUtil.AppendDirectory, and rebuilds the panel so the folder shows as a category.
        /// </summary>
        private void DRYYBBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The working directory is saved and restored because the "bg" folder in
                // InitBgType is resolved relative to it, and choosing a folder can change it.
                string cDir = System.Environment.CurrentDirectory;
                string localMusicDir = CommonTools.chooseDirectory();
                if (string.IsNullOrWhiteSpace(localMusicDir))
                {
                    return;
                }
                TxtUtil.AppendDirectory(Path.Combine(Config.commonApplicationData, "LocalMusicDir.txt"), localMusicDir);
                InitBgType();
                System.Environment.CurrentDirectory = cDir;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Passes the checked category's path to TxtUtil.RemoveDirectory. The panel is rebuilt only
        /// when that call returns true; otherwise a message is shown.
        /// </summary>
        private void SCYYBBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isOk = TxtUtil.RemoveDirectory(Path.Combine(Config.commonApplicationData, "LocalMusicDir.txt"), bgType_);
                if (isOk)
                {
                   InitBgType();
                }
                else
                {
                    MessageBox.Show("该文件夹不能删除");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores the text only; no query runs here.
        /// </summary>
        private void Tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                keyWords = tb.Text;
            }
            catch { }
        }

        private void ZDYBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restored at the end, because the file dialog can change the working directory
                // that the relative "bg" path depends on.
                string cDir = System.Environment.CurrentDirectory;
                //创建对话框  
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "音频文件(*.mp3;*.wav;*.wma)|*.mp3;*.wav;*.wma;";
                if (openFileDialog.ShowDialog() == true)
                {
                    // The file is copied only if TryOpenInputFile can open it as audio.
                    if (TryOpenInputFile(openFileDialog.FileName))
                    {

                        // Only the last path segment of bgType_ is used. Example: bgType_
                        // "D:\app\bg\Rain" and file "x.mp3" give <data>\bg\Rain\x.mp3, wherever
                        // the category came from.
                        DirectoryInfo directoryInfo = new DirectoryInfo(bgType_);

                        string fileDir = Path.Combine(Config.commonApplicationData, "bg\\" + directoryInfo.Name + "\\" + openFileDialog.SafeFileName);
                        //数据目录下还没有该分类的文件夹时先建
                        Directory.CreateDirectory(Path.GetDirectoryName(fileDir));
                        // Overwrite is true, so a file with the same name already in that category
                        // is replaced.
                        File.Copy(openFileDialog.FileName, fileDir, true);

                        // Re-runs the query so the imported file appears, still filtered by
                        // keyWords.
                        QueryBtn_Click(null, null);
                    }
                }

                System.Environment.CurrentDirectory = cDir;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Lists the checked category's files. It scans both the category folder itself and the
        /// folder of the same name under the data folder's "bg".
        /// </summary>
        private void QueryBtn_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                _li = new ObservableCollection<FileInfo>();

                DirectoryInfo directoryInfo = new DirectoryInfo(bgType_);

                var localBgDir = Path.Combine(Config.commonApplicationData, "bg\\" + directoryInfo.Name);
                if (!Directory.Exists(localBgDir))
                {
                    // When the data folder has no folder for this category, the data folder's
                    // "txt" folder is scanned as the second source instead.
                    localBgDir = Path.Combine(Config.commonApplicationData, "txt");
                }
                DirectoryInfo directoryInfo2 = new DirectoryInfo(localBgDir);

                FileInfo[] fileInfos_mp3 = directoryInfo.GetFiles("*.mp3");
                FileInfo[] fileInfos_mp3_2 = directoryInfo2.GetFiles("*.mp3");

                // Results are ordered as category-folder mp3, data-folder mp3, category-folder
                // wav, then data-folder wav.
                FileInfo[] fileInfos_mp3_1 = new FileInfo[fileInfos_mp3.Length + fileInfos_mp3_2.Length];
                Array.Copy(fileInfos_mp3, 0, fileInfos_mp3_1, 0, fileInfos_mp3.Length);
                Array.Copy(fileInfos_mp3_2, 0, fileInfos_mp3_1, fileInfos_mp3.Length, fileInfos_mp3_2.Length);



                FileInfo[] fileInfos_wav = directoryInfo.GetFiles("*.wav");
                FileInfo[] fileInfos_wav_2 = directoryInfo2.GetFiles("*.wav");

                FileInfo[] fileInfos_wav_1 = new FileInfo[fileInfos_wav.Length + fileInfos_wav_2.Length];
                Array.Copy(fileInfos_wav, 0, fileInfos_wav_1, 0, fileInfos_wav.Length);
                Array.Copy(fileInfos_wav_2, 0, fileInfos_wav_1, fileInfos_wav.Length, fileInfos_wav_2.Length);

                foreach (var item in fileInfos_mp3_1)
                {
                    // Blank keyWords lists every file. Otherwise Contains is an ordinal,
                    // case-sensitive substring test on the file name: "rain" matches "rain1.mp3"
                    // but not "Rain1.mp3".
                    if (string.IsNullOrWhiteSpace(keyWords))
                    {
                        _li.Add(item);
                    }
                    else
                    {
                        if (item.Name.Contains(keyWords))
                        {
                            _li.Add(item);
                        }
                    }
                    
                }
                foreach (var item in fileInfos_wav_1)
                {
                    if (string.IsNullOrWhiteSpace(keyWords))
                    {
                        _li.Add(item);
                    }
                    else
                    {
                        if (item.Name.Contains(keyWords))
                        {
                            _li.Add(item);
                        }
                    }
                }

                // A fresh collection is assigned each time, so earlier checkbox states in the grid
                // are not kept.
                dataGrid.ItemsSource = _li;





            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Fired for the checked button of the "bgType" group; it switches the category and lists
        /// its files straight away.
        /// </summary>
        private void Rb_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                bgType_ = rb.DataContext.ToString();
                QueryBtn_Click(null, null);
            }
            catch { }
        }


        /// <summary>
        /// Result of the dialog. It is set only by OkBtn_Click and stays unset after Cancel or the
        /// No button.
        /// </summary>
        public BgMusic bgMusic { get; internal set; }

        /// <summary>
        /// Builds bgMusic from the rows whose first-column checkbox is checked. Any preview is
        /// stopped before the dialog closes.
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                stopHLink_Click(null, null);

                string bgName = string.Empty;
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    // Checkbox state is read from the generated row containers, not from the bound
                    // FileInfo items.
                    DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox chkbox = dataGrid.Columns[0].GetCellContent(row) as CheckBox;

                    if (chkbox.IsChecked == true)
                    {
                        bgName += ((FileInfo)dataGrid.Items[i]).FullName;
                        // Each chosen path is followed by "@&@", the trailing one included. Two
                        // files give "C:\m\a.mp3@&@C:\m\b.wav@&@".
                        bgName += "@&@";

                    }

                }

                bgMusic = new BgMusic();

                // When no row is checked, bgName is null rather than an empty string.
                if (string.IsNullOrWhiteSpace(bgName))
                {
                    bgMusic.bgName = null;
                }
                else
                {
                    bgMusic.bgName = bgName;
                }
                bgMusic.bgVolume1 = sliderBgYinliang.Value;
                bgMusic.bgVolume2 = sliderBgYinliang2.Value;
                // isNTimes is true only when the nTimes radio button is checked; an unchecked or
                // indeterminate state counts as false.
                bgMusic.isNTimes = nTimesRadioBtn.IsChecked == true ? true : false;

                // Setting DialogResult ends a ShowDialog call with true, so the caller can read
                // bgMusic.
                this.DialogResult = true;
                this.Close();
            }
            catch
            {
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                stopHLink_Click(null, null);

                // The caller's ShowDialog returns false, and bgMusic keeps its earlier value.
                this.DialogResult = false;
                this.Close();
            }
            catch { }

        }

        /// <summary>
        /// Previews the selected file, or the first row when none is selected. A message is shown
        /// only when the grid is empty.
        /// </summary>
        private void palyHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileInfo file = dataGrid.SelectedItem as FileInfo;
                if (file == null)
                {
                    dataGrid.SelectedIndex = 0;
                    file = (FileInfo)dataGrid.SelectedItem;
                }
                if (file == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                // The previous player is stopped and dropped, so only one preview plays at a time.
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer = null;
                }

                mediaPlaer = new MediaPlayer();
                // FileInfo.FullName is absolute, so the Uri is a file URI.
                var uri = new Uri(file.FullName);
                mediaPlaer.Open(uri);
                mediaPlaer.Play();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a modal caller sees false, the same as Cancel.
        /// </summary>
        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            stopHLink_Click(null, null);
            this.Close();
        }
        private void sliderBgYinliang_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null check is needed because ValueChanged can fire while InitializeComponent
            // runs, before the label exists.
            if (labelBgYinliang != null)
            {
                // The cast truncates the value: 37.8 shows as "37".
                int b = (int)e.NewValue;
                labelBgYinliang.Content = b + "";
            }
        }

        private void sliderBgYinliang2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (labelBgYinliang2 != null)
            {
                int b = (int)e.NewValue;
                labelBgYinliang2.Content = b + "";
            }
        }


        /// <summary>
        /// Also called by OK, Cancel and No, so a preview never outlives the dialog.
        /// </summary>
        private void stopHLink_Click(object sender, RoutedEventArgs e)
        {
            if (mediaPlaer != null)
            {
                mediaPlaer.Stop();
                mediaPlaer = null;
            }
        }





        /// <summary>
        /// Checks that a file can be decoded before it is imported.
        /// </summary>
        private bool TryOpenInputFile(string file)
        {
            bool ok = false;
            try
            {
                // Only on OS major version 6 and above is the file opened with NAudio's
                // MediaFoundationReader, then disposed at once. Older systems skip the check and
                // get true.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    using (new MediaFoundationReader(file))
                    { }
                }
                ok = true;

            }
            catch (Exception ex)
            {
                // On failure the user sees the reader's message, and false is returned so nothing
                // is copied.
                MessageBox.Show(string.Format("Not a supported input file ({0})", ex.Message));
            }
            return ok;
        }

        /// <summary>
        /// After confirmation, removes the selected file from the listing and then deletes it from
        /// disk.
        /// </summary>
        private void deleteHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("确认要删除该音乐吗？", "请确认", MessageBoxButton.OKCancel);

                // Only Cancel aborts; closing the box any other way yields OK here.
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }

                FileInfo file = dataGrid.SelectedItem as FileInfo;
                if (file != null)
                {
                    // Removing from _li drops the row, because _li is the grid's ItemsSource.
                    _li.Remove(file);
                    dataGrid.Items.Refresh();
                }
                else
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                File.Delete(file.FullName);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The header checkbox selects all rows and copies its own state onto every row checkbox,
        /// which OkBtn_Click later reads.
        /// </summary>
        private void ckbSelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                dataGrid.SelectAll();

                CheckBox chkbox = (CheckBox)sender;
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox chkbox2 = dataGrid.Columns[0].GetCellContent(row) as CheckBox;
                    chkbox2.IsChecked = chkbox.IsChecked;

                }
            }
            catch { }
        }

        /// <summary>
        /// Mirror of the checked handler: it clears selection and copies the unchecked state onto
        /// every row.
        /// </summary>
        private void ckbSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                dataGrid.UnselectAll();
                CheckBox chkbox = (CheckBox)sender;
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox chkbox2 = dataGrid.Columns[0].GetCellContent(row) as CheckBox;
                    chkbox2.IsChecked = chkbox.IsChecked;

                }
            }
            catch { }
        }

        /// <summary>
        /// A left click toggles the checkbox of the selected row. With no selection the index is
        /// -1, and the resulting exception is swallowed.
        /// </summary>
        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(dataGrid.SelectedIndex);

                CheckBox chkbox = dataGrid.Columns[0].GetCellContent(row) as CheckBox;

                if (chkbox.IsChecked == true)
                {
                    chkbox.IsChecked = false;
                }
                else
                {
                    chkbox.IsChecked = true;
                }
            }
            catch
            {

            }
        }
    }


}
