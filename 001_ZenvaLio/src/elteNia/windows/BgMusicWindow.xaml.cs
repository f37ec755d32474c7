/*
 * Lets the user preview background music from a window of buttons. A click takes the button's
 * caption, finds the row of App.bg whose first column matches it, and plays the third column of
 * that row as a media location. One MediaPlayer is shared by every click. The mouse-enter and
 * mouse-leave handlers only change how the button looks, and closing the window stops playback.
 */
using System;
using System.Windows;

namespace elteNia.windows
{
    /// <summary>
    /// BgMusicWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BgMusicWindow : Window
    {
        /// <summary>
        /// Created on the first click and reused after that, so a new preview replaces the current
        /// track instead of playing over it. Set back to null when the window closes.
        /// </summary>
        private System.Windows.Media.MediaPlayer mediaPlaer = null;

        public BgMusicWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caption is the lookup key, so it must equal a title in column 0 of App.bg
                // exactly.
                string text = (sender as System.Windows.Controls.Button).Content.ToString();
                string textId = this.getIdByName(text);
                if (mediaPlaer == null)
                {
                    mediaPlaer = new System.Windows.Media.MediaPlayer();
                }
                // Exceptions thrown here, or by the cast and lookup above, are caught below and
                // shown in a message box.
                mediaPlaer.Open(new Uri(textId, UriKind.RelativeOrAbsolute));
                mediaPlaer.Play();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("试听失败！" + ex.Message);
            }
        }

        /// <summary>
        /// Undoes the red border and half opacity that Button_MouseEnter sets.
        /// </summary>
        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Button).BorderBrush = null;
            (sender as System.Windows.Controls.Button).BorderThickness = new System.Windows.Thickness(0);
            (sender as System.Windows.Controls.Button).Opacity = 1;
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Button).BorderBrush = System.Windows.Media.Brushes.Red;
            (sender as System.Windows.Controls.Button).BorderThickness = new System.Windows.Thickness(2);
            (sender as System.Windows.Controls.Button).Opacity = 0.5;
        }

        /// <summary>
        /// Scans the rows of App.bg in order and returns column 2 of the first row whose column 0
        /// equals content. Returns string.Empty when no row matches.
        /// </summary>
        private string getIdByName(string content)
        {
            string rId = string.Empty;
            for (int i = 0; i < App.bg.GetLength(0); i++)
            {
                string title = App.bg[i, 0];
                if (content.Equals(title))
                {
                    rId = App.bg[i, 2];
                    break;
                }
            }
            return rId;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Skips the stop when nothing has been previewed yet.
            if (mediaPlaer != null)
            {
                mediaPlaer.Stop();
                mediaPlaer = null;
            }
        }
    }
}
