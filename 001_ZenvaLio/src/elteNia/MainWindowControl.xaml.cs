/*
 * Code-behind for the headquarters control main window. Before the XAML loads, the constructor
 * tries to read a serial from the key reader. A non-blank serial turns on App.isCanOffLine and is
 * saved, trimmed, as the register code. Page switching and closing work as in the terminal window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SoftKey;
using ZenvaLio.Quartz;
using sing_broadcast;

namespace elteNia
{
    /// <summary>
    /// MainWindowControl.xaml 的交互逻辑（控制模式：总部，管理终端和分组，推送多店任务）
    /// </summary>
    public partial class MainWindowControl : Window
    {
        public MainWindowControl()
        {
            //加密狗：分组管理和多店任务推送都要求插入，页面加载前读取
            try
            {
                // Any exception is swallowed here. A missing or unreadable key leaves the flag and
                // the saved code unchanged, and the window still opens.
                string serialNumber = YTSoftKeyUtil.GetResiterCodeFromTY();
                if (!string.IsNullOrWhiteSpace(serialNumber))
                {
                    App.isCanOffLine = true;
                    elteNia.Properties.Settings.Default.RegisterCode = serialNumber.Trim();
                    elteNia.Properties.Settings.Default.Save();
                }
            }
            catch
            {
            }
            // Runs after the key check, so pages created from the XAML already see the updated
            // flag and settings.
            InitializeComponent();
            this.Title = App.GetTitle();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            //只显示选中的页面
            foreach (Frame frame in FrameGrid.Children)
            {
                frame.Visibility = frame == (sender as RadioButton).Tag ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Listeners registered for an int under this token hear about the close before the
            // jobs stop.
            Messenger.Default.Send(1, "MainWindowClosed");
            QuartzHelper.Instance.StopJobs();
        }
    }
}
