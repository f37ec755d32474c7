/*
 * Edits a daily broadcast task in a dialog. The constructor either loads an existing
 * DailyTaskModel into the checkboxes and date picker, or makes a new one that defaults to
 * 10:00–12:00 and today, and then binds it as DataContext. The save button writes date, status and
 * both times back into that same instance, exposed as dailyTaskModel, and returns DialogResult
 * true. The cancel button just closes.
 */
using ZenvaLio.model;
using ZenvaLio.pages;
using System;
using System.Windows;

namespace ZenvaLio.windows
{
    /// <summary>
    /// DailyTaskWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class DailyTaskWindow2 : Window
    {

        /// <summary>
        /// Passing null starts a new task. With a non-null model, the save button changes that
        /// caller-supplied instance directly.
        /// </summary>
        public DailyTaskWindow2(DailyTaskModel dailyTaskModel)
        {
            InitializeComponent();
            if (dailyTaskModel != null)
            {
                this.Title = "编辑播报任务";
                this.dailyTaskModel = dailyTaskModel;
                // Status is kept as literal text: "停止" checks StatusCBox, and on save the box maps
                // back to "停止" or "运行".
                if ("停止".Equals(dailyTaskModel.Status))
                {
                    StatusCBox.IsChecked = true;
                }

                // An empty or whitespace date means no date limit, so NoDateCBox starts checked
                // and the picker keeps no value.
                if (string.IsNullOrWhiteSpace(dailyTaskModel.Date))
                {
                    NoDateCBox.IsChecked = true;
                }
                else
                {
                    this.datePicker.Text = dailyTaskModel.Date;
                }

            }
            else
            {
                this.dailyTaskModel = new DailyTaskModel()
                {
                    StartTime = "10:00",
                    EndTime = "12:00"
                };
                this.datePicker.SelectedDate = DateTime.Today;
            }



            // This is set last so bindings see whichever model was chosen above.
            this.DataContext = this.dailyTaskModel;
        }

        private void datePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            // Hiding the picker here and showing it again in CheckBox_Unchecked keeps it out of
            // view while the no-date option applies.
            this.datePicker.Visibility = Visibility.Hidden;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.datePicker.Visibility = Visibility.Visible;
        }

        internal DailyTaskModel dailyTaskModel;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A task with no date limit gets "" as its date. Otherwise a date must be picked; the
            // picker text is parsed in the current culture and stored as yyyy-MM-dd.
            if (NoDateCBox.IsChecked == true)
            {
                dailyTaskModel.Date = "";
            }
            else
            {
                // This check runs only when a date is required, so a no-date task saves without a
                // picked date.
                if (this.datePicker.SelectedDate == null)
                {
                    MessageBox.Show("请选择日期");
                    return;
                }
                string dt = DateTime.Parse(this.datePicker.Text.ToString()).ToString("yyyy-MM-dd");

                dailyTaskModel.Date = dt;
            }

            if (StatusCBox.IsChecked == true)
            {
                dailyTaskModel.Status = "停止";
            }
            else
            {
                dailyTaskModel.Status = "运行";
            }
            // Times are stored in 24-hour form, so a picker value of 2:05 PM becomes "14:05".
            dailyTaskModel.StartTime = this.startTimePicker.Value.Value.ToString("HH:mm");
            dailyTaskModel.EndTime = this.endTimePicker.Value.Value.ToString("HH:mm");



            // Setting DialogResult closes a ShowDialog call with true, which tells the caller that
            // the model was updated.
            DialogResult = true;
            Close();

        }

        /// <summary>
        /// Closing without a DialogResult makes ShowDialog return false, and the model's date and
        /// status stay as they were.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
