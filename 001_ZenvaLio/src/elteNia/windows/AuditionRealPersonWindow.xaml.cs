/*
 * On window load, fills a wrap panel with ten sample audition entries, each an AuditionUserControl
 * wrapping an AuditionPerson with an indexed name and an empty audio list, placed after an empty
 * spacer.
 */
using System.Windows;
using elteNia.control;
using elteNia.model;

namespace elteNia.windows
{
    /// <summary>
    /// AuditionRealPersonWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuditionRealPersonWindow : Window
    {
        public AuditionRealPersonWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first stops a repeated Loaded event from appending a second set.
            MyWrapPanel.Children.Clear();
            for (int i = 0; i < 10; i++)
            {

                System.Windows.Controls.TextBlock tb = new System.Windows.Controls.TextBlock();
                // The empty 50-wide block only adds spacing before each control.
                tb.Width = 50;
                MyWrapPanel.Children.Add(tb);

                System.Collections.Generic.List<AudioOnWeb> listmusicurl = new System.Collections.Generic.List<AudioOnWeb>();
                 AudioOnWeb  music2= new AudioOnWeb();
                music2.name = "示例超市.mp3";
                music2.url = "http://www.baidu.com";
                AuditionPerson person = new AuditionPerson("张三"+i,"白字5元",listmusicurl);
                AuditionUserControl ap = new AuditionUserControl(person);
                MyWrapPanel.Children.Add(ap); 
            }
        }
    }
}
