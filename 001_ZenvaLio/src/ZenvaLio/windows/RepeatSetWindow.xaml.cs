/*
 * Asks for a repeat interval. The selected hour and minute combo box items become RepeatTS, and
 * the dialog returns true, while cancel returns false.
 */
using System;
using System.Windows;

namespace ZenvaLio.windows
{
    /// <summary>
    /// RepeatSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RepeatSetWindow : Window
    {
        public RepeatSetWindow()
        {
            InitializeComponent();
        }
        public TimeSpan RepeatTS { get; internal set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Item text is parsed as integers: hour "1" and minute "30" give 01:30:00. A
                // missing selection or non-numeric text throws, which is swallowed, so the dialog
                // stays open.
                int m = int.Parse((this.MinitueCB.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString());
                int h = int.Parse((this.HourCB.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString());
                this.RepeatTS = new TimeSpan(h,m,0 );
                this.DialogResult = true;

                Close();
            }
            catch
            {

            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caller sees false and should ignore RepeatTS.
                this.DialogResult = false;
                Close();
            }
            catch
            {

            }
        }
    }
}
