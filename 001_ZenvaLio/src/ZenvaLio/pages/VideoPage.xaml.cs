/*
 * Shows a media element with a play/pause image on top, and hides that image after the mouse has
 * been idle for a few seconds. Page_Loaded starts a one-second timer, and each tick checks
 * MouseMonitorHelper. Moving the mouse over the media shows the image again, and clicking the
 * image switches between playing and paused.
 */
using ZenvaLio.util;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

using System;

using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using System.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using NAudio.Wave;
using ZenvaLio.pages;

namespace ZenvaLio.pages
{
    /// <summary>
    /// VideoPage.xaml 的交互逻辑
    /// </summary>
    public partial class VideoPage : Page
    {
        /// <summary>
        /// Tracks whether MyMedia is playing, so Image_MouseDown knows whether to pause or play
        /// next.
        /// </summary>
        bool isplay = false;
        private  DispatcherTimer Timer_MouseMove;
        public VideoPage()
        {
            InitializeComponent();
          
           
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Timer_MouseMove = new DispatcherTimer();
            Timer_MouseMove.Tick += Timer_MouseMove_Tick;
            // The interval is one second, so three idle ticks in a row hide the image after about
            // three seconds.
            Timer_MouseMove.Interval = new TimeSpan(0, 0, 1);
            Timer_MouseMove.Start();
        }

        private void Timer_MouseMove_Tick(object sender, EventArgs e)
        {
            try
            {
                // CheckCount is static on MouseMonitorHelper, so other code can read or reset the
                // same counter. Any tick where HaveUsedTo() returns true sets it back to zero.
                if (MouseMonitorHelper.HaveUsedTo() == false)
                {
                    MouseMonitorHelper.CheckCount++;
                    if (MouseMonitorHelper.CheckCount == 3)
                    {
                        // The counter is reset as the image is hidden, so the next three idle
                        // ticks count from zero again.
                        MouseMonitorHelper.CheckCount = 0;
                        MyImage.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    MouseMonitorHelper.CheckCount = 0;
                }
            }
            catch
            {
                throw;
            }
        }

        private void MyMedia_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            
        }

        private void MyMedia_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MyImage.Visibility = Visibility.Visible;
        }

        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The icon shown is the action the next click will take: Pause.png while playing,
            // start.png while paused.
            if (isplay == false)
            {
                MyMedia.Play();
                isplay = true;
                MyImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/Pause.png"));
            }
            else
            {
                MyMedia.Pause();

                isplay = false;
                MyImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/start.png"));
            }
        }
    }
}
