/*
 * Dialog for editing a title: it opens with oldTitle in the text box, and on the button click it
 * stores the trimmed text in name and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenvaLio.windows
{
    /// <summary>
    /// AddTimeTabletWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddTimeTabletWindow : Window
    {
        public string name { get; set; }
        public AddTimeTabletWindow(string oldTitle="")
        {
            InitializeComponent();
            this.tb.Text = oldTitle;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.name = this.tb.Text.Trim();
            // Setting DialogResult requires the window to have been opened with ShowDialog, which
            // then returns true.
            this.DialogResult = true;
            Close();
        }
    }
}
