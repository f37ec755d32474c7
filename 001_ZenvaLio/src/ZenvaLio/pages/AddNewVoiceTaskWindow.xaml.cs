/*
 * Provides a page for editing a voice broadcast task. Its data context is a view model built from
 * a null task, or from the task passed later to SetExtraData. Left-clicking a label either inserts
 * the label's Tag text into the text box or opens a file picker and inserts the chosen mp3/wav
 * path in brackets. The page passes the text length on after each edit and shows the slider volume
 * as a whole number. On load it shows the sound-card radio buttons only when the playClass setting
 * is 2, and writes their checked states into the view model's Value.WaveOuts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenvaLio.pages
{
    /// <summary>
    /// AddNewVoiceTaskWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddNewVoiceTaskWindow : Page, IBasePage
    {
        public AddNewVoiceTaskWindow()
        {
            InitializeComponent();
            // Uses a view model built from a null task until SetExtraData supplies a real task.
            DataContext = new sing_broadcast.ViewModel.AddNewVoiceTaskWindowVM(null);
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)//对象判断
                {
                    // The Tag is either literal text to insert or the marker string compared on
                    // the next line, which opens the file picker instead.
                    string tag = (sender as System.Windows.Controls.Label).Tag.ToString();

                    if ("外部音频".Equals(tag))
                    {
                        voiceFile();
                    }
                    else
                    {
                        // SelectedText becomes the selection followed by the tag, so a selected
                        // "ab" turns into "ab" plus the tag text.
                        text.SelectedText += tag;
                    }
                }
            }
            catch { }
        }

        private void voiceFile()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Multiselect = false;
                dlg.Title = "file";
                dlg.Filter = "文件(*.mp3,*.wav)|*.mp3;*.wav;";
                // ShowDialog returns a nullable bool, and Value is true only when the user
                // confirmed a file.
                if (dlg.ShowDialog().Value)
                {
                    string[] filePaths = dlg.FileNames;
                    string file = filePaths[0];

                    if (file.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Rewrites the extension in lower case, so "song.MP3" becomes "song.mp3".
                        file = file.Substring(0, file.Length - 4) + ".mp3";
                    }

                    if (file.EndsWith(".wav", StringComparison.CurrentCultureIgnoreCase))
                    {
                        file = file.Substring(0, file.Length - 4) + ".wav";
                    }

                    if (filePaths != null && filePaths.Length > 0)
                    {
                        // Inserts the path in brackets, for example "[C:\a\b.wav]", at the
                        // selection in the same way as a label tag.
                        text.SelectedText += ("[" + file + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Passes the character count to TitleEx.set on every change, and any exception is
                // ignored.
                int len = text.Text.Length;
                TitleEx.set(len);
            }
            catch (Exception)
            {

            }
        }

        public void SetExtraData(Object ExtraData)
        {
            if (ExtraData != null)
                DataContext = new sing_broadcast.ViewModel.AddNewVoiceTaskWindowVM(ExtraData as sing_broadcast.Model.BoardcastTaskModel);
        }

        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The cast truncates, so a slider value of 37.8 shows as 37.
                int volume = (int)e.NewValue;

                volumeLabel.Content = volume;
            }
            catch { }
        }

        private void wd_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (elteNia.Properties.Settings.Default.playClass != 2)
                {
                    voiceLabel.Visibility = System.Windows.Visibility.Collapsed;
                    voiceUG.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // NAudio reports the number of wave output devices.
                    int cout = NAudio.Wave.WaveOut.DeviceCount;

                    //将不允许的声卡隐藏掉
                    for (int i = cout; i < 10; i++)
                    {
                        // Hides the buttons from index cout up to index 9, and Hidden keeps their
                        // layout space. For example, with 3 devices the buttons at indexes 3 to 9
                        // are hidden.
                        voiceUG.Children[i].Visibility = System.Windows.Visibility.Hidden;
                    }

                }
            }
            catch
            {

            }
        }

        private void voice_Checked(object sender, RoutedEventArgs e)
        {
            // 选中的声卡记入任务（新任务的 WaveOuts 为 null，按钮的绑定写不进去）
            (DataContext as sing_broadcast.ViewModel.AddNewVoiceTaskWindowVM).Value.WaveOuts = voiceUG.Children.OfType<RadioButton>().Select(r => r.IsChecked == true).ToArray();
        }
    }
}
