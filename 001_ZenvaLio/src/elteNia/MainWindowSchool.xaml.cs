/*
 * Code-behind for the school-mode main window. The daily-task and settings radio buttons each make
 * their own frame visible and hide the other. The title comes from App.
 */
using System.Windows;

namespace elteNia
{
    /// <summary>
    /// MainWindowSchool.xaml 的交互逻辑（校园模式）
    /// </summary>
    public partial class MainWindowSchool : Window
    {
        public MainWindowSchool()
        {
            InitializeComponent();
            this.Title = App.GetTitle();
        }

        private void DailyTaskRBtn_Checked(object sender, RoutedEventArgs e)
        {
            //日常任务
            MyFrame.Visibility = Visibility.Visible;
            MyFrame2.Visibility = Visibility.Hidden;
        }

        private void SetRBtn_Checked(object sender, RoutedEventArgs e)
        {
            //设置
            MyFrame.Visibility = Visibility.Hidden;
            MyFrame2.Visibility = Visibility.Visible;
        }
    }
}
