/*
 * Shows a video in a MediaElement: Play sets the source and starts playback, and the MediaEnded
 * handler closes the window when the media finishes.
 */
using System;
using System.Windows;

namespace ZenvaLio.windows
{
    /// <summary>
    /// VideoPlayWindow.xaml 的交互逻辑：播放完毕自动关闭
    /// </summary>
    public partial class VideoPlayWindow : Window
    {
        public VideoPlayWindow()
        {
            InitializeComponent();
        }

        public void Play(string path)
        {
            // RelativeOrAbsolute lets the uri accept both full paths and relative ones.
            mediaElement.Source = new Uri(path, UriKind.RelativeOrAbsolute);
            mediaElement.Play();
        }

        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
