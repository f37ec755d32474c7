/*
 * Lists every voice in App.fyr as a button and plays its sample when clicked, reusing one player
 * across clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace elteNia.windows
{
    /// <summary>
    /// AuditionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuditionWindow : Window
    {
        private MediaPlayer mediaPlaer;

        public AuditionWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MyWrapPanel.Children.Clear();
            // fyr 两列：0 为 id，1 为显示名
            for (int i = 0; i < App.fyr.Length / 2; i++)
            {
                Button btn = new Button();
                btn.Content = App.fyr[i, 1];
                btn.Tag = App.fyr[i, 0];
                btn.Margin = new Thickness(5);
                btn.Click += Button_Click;
                MyWrapPanel.Children.Add(btn);
            }
        }

        /// <summary>
        /// 试听发音人
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // PlaySample takes the current player and returns the one to keep, which the next
                // click passes back. Errors appear in msgTB instead of a dialog.
                mediaPlaer = ZenvaLio.pages.ChimePage.PlaySample(mediaPlaer, (sender as Button).Tag.ToString());
            }
            catch (Exception ex)
            {
                msgTB.Text = ex.Message;
            }
        }
    }
}
