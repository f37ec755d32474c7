/*
 * Dialog bound to AddOnlineMusicWindowVM; pressing OK sets DialogResult to true, which closes the
 * window and makes ShowDialog return true.
 */
using System.Windows;
using sing_broadcast.ViewModel;

namespace ZenvaLio.windows
{
    /// <summary>
    /// AddOnlineMusicWindow.xaml 的交互逻辑：勾选网络歌曲
    /// </summary>
    public partial class AddOnlineMusicWindow : Window
    {
        public AddOnlineMusicWindow()
        {
            InitializeComponent();
            DataContext = new AddOnlineMusicWindowVM();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
