/*
 * Code-behind for the store-terminal main window. Radio buttons switch between pages. Closing the
 * window notifies Messenger listeners and then stops the scheduled jobs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenvaLio.Quartz;
using sing_broadcast;

namespace elteNia
{
    /// <summary>
    /// MainWindowClient.xaml 的交互逻辑（终端模式：门店，不设定时播放，定时任务轮询总部多店任务）
    /// </summary>
    public partial class MainWindowClient : Window
    {
        public MainWindowClient()
        {
            InitializeComponent();
            this.Title = App.GetTitle();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            //只显示选中的页面
            foreach (Frame frame in FrameGrid.Children)
            {
                // The loop casts each child of FrameGrid to Frame, so the grid may hold only
                // frames. The checked button's Tag must be the frame to show; every other frame is
                // hidden.
                frame.Visibility = frame == (sender as RadioButton).Tag ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Messenger.Default.Send(1, "MainWindowClosed");
            QuartzHelper.Instance.StopJobs();
        }
    }
}
