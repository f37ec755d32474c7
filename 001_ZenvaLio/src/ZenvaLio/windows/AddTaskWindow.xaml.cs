/*
 * Lets the user pick a wav file and hands it to AddTimerWindow; this window closes only when that
 * dialog returns true.
 */
using System.Windows;
using elteNia.util;

namespace ZenvaLio.windows
{
    /// <summary>
    /// AddTaskWindow.xaml 的交互逻辑：选择配音文件后进入定时播放设置
    /// </summary>
    public partial class AddTaskWindow : Window
    {
        public AddTaskWindow()
        {
            InitializeComponent();
        }

        private void chooseBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] files = CommonTools.chooseFile("wav文件|*.wav");
                // A null result ends the handler quietly; when several files come back, only
                // files[0] is used.
                if (files == null)
                {
                    return;
                }
                AddTimerWindow window = new AddTimerWindow(files[0], null);
                if (window.ShowDialog() == true)
                {
                    this.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Errors from choosing a file or from the timer dialog are shown in a message box
                // instead of propagating.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
