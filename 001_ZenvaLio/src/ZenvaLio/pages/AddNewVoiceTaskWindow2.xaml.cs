/*
 * Provides a standalone window for editing a broadcast task that is handed in to its constructor
 * and wrapped in AddNewVoiceTaskWindowVM2. Left-clicking a label inserts its Tag into the text box
 * at the selection. The external-audio label instead opens an mp3/wav picker and inserts the
 * bracketed path. Every text edit passes the length to TitleEx.set, and the volume slider is
 * mirrored as an integer label. On load, the sound-card radio buttons appear only when playClass
 * is 2, with any beyond the device count hidden. Checking a button stores all buttons' checked
 * states in the view model's Value.WaveOuts.
 */
using Newtonsoft.Json;
using NPOI.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenvaLio.pages
{
    /// <summary>
    /// AddNewVoiceTaskWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class AddNewVoiceTaskWindow2 : Window
    {
        public AddNewVoiceTaskWindow2(sing_broadcast.Model.BoardcastTaskModel srt)
        {
            InitializeComponent();
            // The view model wraps the task passed by the caller, and SetExtraData can replace it
            // later.
            DataContext = new sing_broadcast.ViewModel.AddNewVoiceTaskWindowVM2(srt);
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)//对象判断
                {
                    // A Label whose Tag equals the marker string on the next line triggers the
                    // file picker, and any other Tag text is inserted directly.
                    string tag = (sender as System.Windows.Controls.Label).Tag.ToString();

                    if ("外部音频".Equals(tag))
                    {
                        voiceFile();
                    }
                    else
                    {
                        // Appending keeps any selected text and places the tag right after it.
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
                // .Value is true only when the dialog was confirmed.
                if (dlg.ShowDialog().Value)
                {
                    string[] filePaths = dlg.FileNames;
                    string file = filePaths[0];

                    if (file.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Lower-cases the extension, turning "clip.Mp3" into "clip.mp3", and the
                        // next check does the same for ".WAV".
                        file = file.Substring(0, file.Length - 4) + ".mp3";
                    }

                    if (file.EndsWith(".wav", StringComparison.CurrentCultureIgnoreCase))
                    {
                        file = file.Substring(0, file.Length - 4) + ".wav";
                    }

                    if (filePaths != null && filePaths.Length > 0)
                    {
                        // The bracketed path, such as "[D:\x.mp3]", lands at the selection in the
                        // text.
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
                int len = text.Text.Length;
                // The length is recomputed from the full text on every edit, and failures are
                // silently ignored.
                TitleEx.set(len);
            }
            catch (Exception)
            {

            }
        }

        public void SetExtraData(Object ExtraData)
        {
            if (ExtraData != null)
                DataContext = new sing_broadcast.ViewModel.AddNewVoiceTaskWindowVM2(ExtraData as sing_broadcast.Model.BoardcastTaskModel);
        }

        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Truncates toward zero, so 12.9 is displayed as 12.
                int volume = (int)e.NewValue;

                volumeLabel.Content = volume;
            }
            catch { }
        }

        private void wd_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // For any playClass other than 2, the label and the button group are collapsed and
                // take no space.
                if (elteNia.Properties.Settings.Default.playClass != 2)
                {
                    voiceLabel.Visibility = System.Windows.Visibility.Collapsed;
                    voiceUG.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    int cout = NAudio.Wave.WaveOut.DeviceCount;

                    //将不允许的声卡隐藏掉
                    for (int i = cout; i < 10; i++)
                    {
                        // With 2 output devices, the children at indexes 2 through 9 are hidden
                        // while still occupying their grid cells.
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
            (DataContext as sing_broadcast.ViewModel.AddNewVoiceTaskWindowVM2).Value.WaveOuts = voiceUG.Children.OfType<RadioButton>().Select(r => r.IsChecked == true).ToArray();
        }
    }
}
