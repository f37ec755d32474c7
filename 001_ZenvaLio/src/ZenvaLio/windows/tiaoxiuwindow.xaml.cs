/*
 * Lets the user edit ten date pairs, each mapping a from date to a to date, and apply them as the
 * shared App.tiaoxius dictionary. Selecting a row loads its dates into two date pickers, and
 * picker changes write back into that row. OK keeps only completed pairs and saves them as
 * tiaoxiu.json. When no pairs remain, it clears the dictionary and deletes the file.
 */
using Aliyun.OSS.Samples;
using ZenvaLio.model;
using ZenvaLio.util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using elteNia;

namespace ZenvaLio.windows
{
    /// <summary>
    /// TiaoxiuWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TiaoxiuWindow : Window
    {
        /// <summary>
        /// Rows bound to the grid; Window_Loaded and clearBtn_Click replace this list. A to of
        /// DateTime.MinValue marks a row with no target date.
        /// </summary>
        ObservableCollection<Tiaoxiu> li;

        public TiaoxiuWindow()
        {
            InitializeComponent();
        }



        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row shows 1.
            e.Row.Header = (e.Row.GetIndex() + 1);
        }

        private void toDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int selectedIndex = this.dataGrid.SelectedIndex;
                // With no row selected, SelectedIndex is -1 and ElementAt throws; a cleared picker
                // makes SelectedDate.Value throw. Either way the empty catch leaves the row
                // unchanged.
                li.ElementAt(selectedIndex).to = this.toDatePicker.SelectedDate.Value;
                // Refresh redraws the rows so the edited date appears; the selection is then set
                // back to the same index.
                this.dataGrid.Items.Refresh();
                this.dataGrid.SelectedIndex = selectedIndex;
            }
            catch { }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.tiaoxius = new Dictionary<DateTime, DateTime>();
                foreach (var item in li)
                {
                    // Skips rows whose to is still DateTime.MinValue and rows that map a date to
                    // itself.
                    if (!DateTime.MinValue.Equals(item.to))
                    {
                        if (!item.from.Equals(item.to))
                        {
                            // Add throws on a repeated from date; the catch then ends the method
                            // without saving or showing success, leaving App.tiaoxius partly
                            // filled.
                            App.tiaoxius.Add(item.from, item.to);
                        }
                    }
                }

                if (App.tiaoxius.Count > 0)
                {
                    SaveCurrentList(null);
                }
                else
                {
                    // With nothing to apply, the shared value becomes null and the saved file is
                    // removed, so no old pairs stay on disk.
                    App.tiaoxius = null;
                    string fullPath = Path.Combine(Config.commonApplicationData, "tiaoxiu.json");
                    if (System.IO.File.Exists(fullPath))
                    {
                        System.IO.File.Delete(fullPath);
                    }
                }

                MessageBox.Show("应用成功");
            }
            catch { }
        }

        /// <summary>
        /// 保存当前调休列表到配置文件
        /// </summary>
        private void SaveCurrentList(string fullPath)
        {
            // A null or blank path falls back to the same tiaoxiu.json that okBtn_Click deletes.
            if (String.IsNullOrWhiteSpace(fullPath))
            {
                fullPath = Path.Combine(Config.commonApplicationData, "tiaoxiu.json");
            }
            string pageStr = JsonConvert.SerializeObject(App.tiaoxius, Newtonsoft.Json.Formatting.Indented);

            JsonFileHelper.Write(fullPath, pageStr);
        }


        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            li = new ObservableCollection<Tiaoxiu>();
            // Midnight today, so generated from dates have no time part; e.g. opened at 15:30, row
            // 1 is today 00:00 and row 10 is nine days later.
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
            for (int i = 0; i < 10; i++)
            {
                Tiaoxiu tx = new Tiaoxiu();
                DateTime from = now.AddDays(i);
                tx.from = from;
                tx.to = DateTime.MinValue;
                li.Add(tx);
            }
            // Stored pairs overwrite rows from the top in the dictionary's enumeration order; the
            // remaining rows keep their generated dates.
            if (App.tiaoxius != null)
            {
                Dictionary<DateTime, DateTime> di = App.tiaoxius;

                for (int i = 0; i < di.Count; i++)
                {
                    li.ElementAt(i).from = di.ElementAt(i).Key;
                    li.ElementAt(i).to = di.ElementAt(i).Value;
                }
            }

            this.dataGrid.ItemsSource = li;
        }

        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int selectedIndex = this.dataGrid.SelectedIndex;
                // Works like the to-picker handler but sets from; it also fires when
                // dataGrid_SelectionChanged sets this picker, writing back the row's own value.
                li.ElementAt(selectedIndex).from = this.datePicker.SelectedDate.Value;
                this.dataGrid.Items.Refresh();
                this.dataGrid.SelectedIndex = selectedIndex;
            }
            catch { }
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only rebuilds the grid; App.tiaoxius and the saved file stay as they are until OK is
            // pressed.
            li = new ObservableCollection<Tiaoxiu>();
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
            for (int i = 0; i < 10; i++)
            {
                Tiaoxiu tx = new Tiaoxiu();
                DateTime from = now.AddDays(i);
                tx.from = from;
                tx.to = DateTime.MinValue;
                li.Add(tx);
            }
            this.dataGrid.ItemsSource = li;
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Tiaoxiu item = this.dataGrid.SelectedItem as Tiaoxiu;
                if (item == null)
                {
                    return;
                }
                this.datePicker.SelectedDate = item.from;
                // A MinValue to is shown as an empty picker rather than as year 1.
                if (DateTime.MinValue.Equals(item.to))
                {
                    this.toDatePicker.SelectedDate = null;
                }
                else
                {
                    this.toDatePicker.SelectedDate = item.to;
                }
            }
            catch (Exception)
            {

            }
        }

    }
}
