/*
 * Provides a WPF settings page that loads stored preferences into its controls and writes changes
 * back to the application settings and to a shop-name text file in the shared application data
 * folder. Most controls save as soon as they change, while the shop name, volumes, city and two
 * checkboxes are saved together only by the save button. The autostart radio buttons create or
 * reuse a shortcut beside the executable and then add or remove it from the autostart locations. A
 * cache button deletes cached speech files and database rows after the user confirms.
 */
using IWshRuntimeLibrary;
using s2t_expert.utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using ZenvaLio.windows;
using elteNia.Properties;
using elteNia.sqlLite;
using elteNia.util;

namespace ZenvaLio.pages
{
    /// <summary>
    /// Interaction logic for SetPage.xaml
    /// </summary>
    public partial class SetPage : Page
    {
        public SetPage()
        {
            InitializeComponent();

            // When isDrameTixg returns true, the page's prompt text is replaced with instructions
            // for pairing a phone.
            if (elteNia.App.isDrameTixg())
            {
                tb.Text = "请使用手机版语音播报APP，扫码配对，配对成功后即可手机输入，远程控制";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string shopStr = shopTextBox.Text;
            // An empty or whitespace shop name stops here, so nothing, including the volumes and
            // checkboxes, is saved.
            if (string.IsNullOrWhiteSpace(shopStr)){
                MessageBox.Show("单位/店铺名称不能为空");
                return;
            }
            TxtUtil.Write(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "shop.txt"), shopStr);
            // The volume text boxes are filled by the slider handlers, so they normally hold whole
            // numbers such as "100".
            Settings.Default.appVolume = int.Parse(appVolume.Text);
            Settings.Default.otherVolume = int.Parse(otherVolume.Text);
            Settings.Default.city = cityTBox.Text.Trim();
            // IsChecked is a nullable bool, so an indeterminate checkbox is stored as false.
            Settings.Default.websocketStart = isWebSockedStart.IsChecked==true?true:false;
            Settings.Default.isMin = isMin.IsChecked==true?true:false;
            // Save persists every setting changed in memory, including ones set earlier by other
            // handlers.
            Settings.Default.Save();
            MessageBox.Show("保存成功");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string txtSchool = TxtUtil.TxtRead(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "shop.txt"));
            if (!string.IsNullOrWhiteSpace(txtSchool))
            {
                shopTextBox.Text = txtSchool;
            }
            if (Settings.Default.IsSelfRunning)
            {
                isStartRButton.IsChecked = true;
            }
            else { 
                isCloseRButton.IsChecked=true;
            }
            int playClass= Settings.Default.playClass;
            // A stored value other than 0, 1 or 2 leaves all three play buttons as the XAML set
            // them.
            if (playClass == 0)
            {
                playOne.IsChecked = true;
            }
            else if(playClass == 1)
            {
                PlayTwo.IsChecked = true;
            }else if (playClass == 2)
                {
                Playthree.IsChecked = true;
            }
            cityTBox.Text = Settings.Default.city;
            int appVolumeInt=Settings.Default.appVolume;
            int otherVolumeInt= Settings.Default.otherVolume;
            appSlider.Value = appVolumeInt;
            otherSlider.Value = otherVolumeInt;
            // These strings must match the radio button contents stored by shopStyle_Checked; any
            // other value falls back to the shop button.
            switch (Settings.Default.AppStartup)
            {
                case "校园模式":
                    schoolStyle.IsChecked = true;
                    break;
                case "商超模式":
                    shopStyle.IsChecked = true;
                    break;
                case "影院模式":
                    VideoStyle.IsChecked = true;
                    break;
                case "控制模式":
                    ControlStyle.IsChecked = true;
                    break;
                case "终端模式":
                    ClientStyle.IsChecked = true;
                    break;
                default:
                    shopStyle.IsChecked = true;
                    break;
            }
            // Only true is applied, so a false setting leaves each checkbox in its XAML default
            // state.
            if (Settings.Default.websocketStart)
            {
                isWebSockedStart.IsChecked = true;
            }
            if (Settings.Default.isMin)
            {
                isMin.IsChecked = true;
            }
        }
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is set before the try, so it stays changed in memory even if a later step
            // throws and Save is skipped.
            Settings.Default.IsSelfRunning = true;
            try
            {
                string ZenvaLioLnk = CreateShortCut(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                SelfRunningUtil.CopyToDir(ZenvaLioLnk);

                string keyName = "ZenvaLio";
                // The registry entry is written only when it is missing, so checking the button
                // again adds no duplicate.
                if (!SelfRunningUtil.IsExistKey(keyName))
                    SelfRunningUtil.SelfRunning(true, keyName, ZenvaLioLnk);

                ShowMsg("已开启开机启动");
                Settings.Default.Save();
                // The minimize option can be used only while autostart is on; the disable handler
                // turns it off again.
                this.isMin.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }

        }
        string CreateShortCut(string path)
        {
            // The shortcut sits beside the executable, for example C:\app\ZenvaLio.exe gives
            // C:\app\ZenvaLio.lnk. An existing .lnk is reused unchanged.
            string dst = path.Replace("ZenvaLio.exe", "ZenvaLio.lnk");
            if (!System.IO.File.Exists(dst))
            {
                var shell = new WshShell();
                IWshShortcut link = (IWshShortcut)shell.CreateShortcut(dst);

                link.TargetPath = path;
                // The working directory is the process's current directory, which can differ from
                // the executable's folder.
                link.WorkingDirectory = Environment.CurrentDirectory;
                // In Windows Script Host, a window style of 1 opens the program in a normal
                // window.
                link.WindowStyle = 1;
                link.Description = "唱语语音播报系统";
                link.Save();
            }
            return dst;

        }
        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsSelfRunning = false;
            try
            {
                // Disabling also goes through CreateShortCut, so a missing shortcut file is
                // created before it is removed from the startup folder.
                string ZenvaLioLnk = CreateShortCut(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                SelfRunningUtil.RemoveFromDir(ZenvaLioLnk);
                string keyName = "ZenvaLio";
                // The registry entry is removed only if it exists, which avoids an error when
                // autostart was never enabled.
                if (SelfRunningUtil.IsExistKey(keyName))
                    SelfRunningUtil.SelfRunning(false, keyName, ZenvaLioLnk);

                ShowMsg("已关闭开机启动");
                Settings.Default.Save();
                this.isMin.IsEnabled = false;
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }
        private void ShowMsg(string message)
        {
            this.msgTextBlock.Text = message;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The cast truncates, so a slider value of 40.7 is shown as 40.
                int value = (int)e.NewValue;
                appVolume.Text = value.ToString();
            }
            catch { }
        }

        private void Slider_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                int value = (int)e.NewValue;
                otherVolume.Text = value.ToString();
            }
            catch { }
        }

        private void resetBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reset only changes controls. Autostart is turned off, playback is set to the
                // second option, and the volumes become 100 and 40. The shop name, city and mode
                // are left as they are.
                isStartRButton.IsChecked = false;
                isCloseRButton.IsChecked = true;
                playOne.IsChecked = false;
                PlayTwo.IsChecked = true;
                appSlider.Value = 100;
                otherSlider.Value = 40;
                isWebSockedStart.IsChecked = false;
                isMin.IsChecked = false;
            }
            catch { }
        }

        private void playOne_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The three play handlers each store a fixed index (0, 1 or 2) and save right
                // away. Page_Loaded maps these indexes back to the buttons.
                elteNia.Properties.Settings.Default.playClass = 0;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }

        private void PlayTwo_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                elteNia.Properties.Settings.Default.playClass = 1;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }

        private void shopStyle_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's visible text itself becomes the stored mode, so changing a button
                // label in XAML also changes the value Page_Loaded must match.
                RadioButton rb =(sender as RadioButton);
                Settings.Default.AppStartup = rb.Content.ToString();
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }

        private void cityBtn_Click(object sender, RoutedEventArgs e)
        {
            // This handler does no lookup. It always asks the user to type the city by hand.
            ShowMsg("获取失败，请手动填写");
        }

        private void Playthree_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                elteNia.Properties.Settings.Default.playClass = 2;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }

        private void remoteBtn_Click(object sender, RoutedEventArgs e)
        {
            RemoteWindow remoteWindow = new RemoteWindow(0);
            // ShowDialog blocks until the remote window closes. The checkbox is then set to
            // whatever value the setting holds at that point.
            remoteWindow.ShowDialog();
            if (Settings.Default.websocketStart)
            {
                isWebSockedStart.IsChecked = true;
            }
            else
            {
                isWebSockedStart.IsChecked = false;
            }
        }

        private void cacheBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("清空后可能导致定时任务不可用，请谨慎操作。","是否清空所有数据缓存？",MessageBoxButton.YesNo)== MessageBoxResult.No)
                {
                    return;
                }
                // If the temp folder does not exist, GetFiles throws into the outer catch, and the
                // database rows are not cleared.
                DirectoryInfo folder = new DirectoryInfo(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData,"temp"));
                FileInfo[] files = folder.GetFiles();   //获取该目录下所有文件对象
                // A failed delete ends the loop silently, so the remaining sample files stay in
                // place, but the database step still runs.
                try
                {
                    foreach (FileInfo file in files)
                    {
                        if (file.Name.StartsWith("tts_sample"))
                        {
                            System.IO.File.Delete(file.FullName);
                        }
                    }
                }
                catch
                {

                }
                
                // The single condition keeps only the row whose id is dub001 and deletes every
                // other row in cache_table. The value includes its own SQL quotes.
                string[] keys ={ "id" };
                string[] actions={ "!=" };
                string[] values ={ "'dub001'" };
                SqLiteFactory.GetInstance().DeleteValuesAND("cache_table", keys, values, actions);
                MessageBox.Show("清空完成");

            }
            catch (Exception ex)
            {
                // Errors here only go to the console, so the user sees no message when clearing
                // fails.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
