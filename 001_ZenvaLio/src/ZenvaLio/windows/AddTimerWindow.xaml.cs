/*
 * Builds or edits one scheduled playback task (TimerTask) for a WAV file and saves it in a JSON
 * list stored in timer\task.txt under Config.commonApplicationData. The constructor seeds defaults
 * and fills the combo boxes. When an id is given it loads the stored task, then reads the audio
 * length from the file and the title from the SQLite "works" table. Radio-button, combo-box and
 * checkbox handlers rewrite the task's type, times, days and display text as the user edits. The
 * three custom modes only react once their radio button has set isEditRadioButton. OkBtn_Click
 * validates the task, appends it or replaces it in the file, and broadcasts it under the "AddTime"
 * token; a popup lets a multi-group task carry semicolon-separated group titles from group.json.
 */
using sing_broadcast;
using ZenvaLio.model;
using ZenvaLio.util;
using Newtonsoft.Json;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using elteNia.sqlLite;
using Aliyun.OSS.Samples;
using elteNia.util;

namespace ZenvaLio.windows
{
    /// <summary>
    /// AddTimerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddTimerWindow : Window
    {
        /// <summary>
        /// The single task instance every handler mutates; OkBtn_Click serializes exactly this
        /// object.
        /// </summary>
        private TimerTask TimerTask_;
        /// <summary>
        /// Stays false until a custom radio button (tag "xx", "***" or "****") is checked. Until
        /// then xxChanged, xxxChanged and xxxxChanged return at once, so selection changes made
        /// earlier leave the task untouched.
        /// </summary>
        private bool isEditRadioButton = false;
        /// <summary>
        /// Audio length in whole seconds; xxxxChanged adds it to the interval when counting plays.
        /// </summary>
        private int audioLen = 0;
        /// <summary>
        /// Id of the task being edited; null or blank means a new task gets a fresh Guid on save.
        /// </summary>
        private string _id;
        private bool _isMulti;
        private string _groups;
        /// <summary>
        /// Set by Window_Loaded for multi tasks so the Checked event raised when it sets
        /// duodianCBox.IsChecked is swallowed once instead of opening the group popup.
        /// </summary>
        private bool isFirstLoad;
        /// <summary>
        /// Built lazily on the first real check of duodianCBox and then reused, so ticks made in
        /// the popup survive closing and reopening it.
        /// </summary>
        ObservableCollection<GroupCheck> groupChecks;

        public AddTimerWindow(string workId, string id,bool isMulti = false,string groups = null)
        {
            // The field has no initializer, so this branch runs on every construction. The
            // defaults describe interval mode (type "0") every 0 h 5 min, played once, with the
            // matching display text.
            if (TimerTask_ == null)
            {
                TimerTask_ = new TimerTask
                {
                    type = "0",
                    hour = 0,
                    minute = 5,
                    hour2 = 0,
                    minute2 = 0,
                    times = 1,
                    status = true,
                    content = "每5分钟播放1次"
                };
            }
            // InitializeComponent must run before InitComboBox and the stopCBox access, since both
            // use controls created from the XAML.
            InitializeComponent();
            InitComboBox();
            // 修改时先取出原任务，不重新选择播放方式时保持原设置
            if (!string.IsNullOrWhiteSpace(id))
            {
                // The task list is reread from disk and the entry whose id matches replaces the
                // defaults. With no match, or a null list, the defaults built above remain.
                List<TimerTask> tasks = JsonConvert.DeserializeObject<List<TimerTask>>(TxtUtil.TxtRead(System.IO.Path.Combine(Config.commonApplicationData, "timer\\task.txt")));
                TimerTask_ = tasks?.Find(t => id.Equals(t.id)) ?? TimerTask_;
                stopCBox.IsChecked = TimerTask_.status;
            }
            // Runs after the load, so workId, duration and title taken from the current file and
            // database overwrite the values stored in the task.
            FillData(workId,id);
            // workId doubles as the WAV file path; a file of 95.7 s gives audioLen 95 because the
            // cast truncates.
            WaveFileReader wf = new WaveFileReader(workId);
            audioLen = (int)wf.TotalTime.TotalSeconds;
            // Stored after FillData; Window_Loaded and OkBtn_Click read these fields later.
            _id = id;
            _isMulti = isMulti;
            _groups = groups;
        }

        /// <summary>
        /// Only acts on a non-blank workId. It records the path, the duration in milliseconds (e.g.
        /// 95.7 s gives 95700) and a title, preferring the newest matching row of the works table
        /// over the file name.
        /// </summary>
        private void FillData(string workId, string id)
        {
            if (!string.IsNullOrWhiteSpace(workId))
            {
                TimerTask_.workId = workId;
                using (WaveFileReader wf = new WaveFileReader(workId))
                {
                    TimerTask_.duration = (int)wf.TotalTime.TotalMilliseconds;
                }
                // Many columns are requested, but only "title" is read below.
                string[] dataItems = new string[] { "id", "title", "type", "create_time", "status","oss_key","voice_name","speed","volume","pitch","rdn","ptext","bg_music","detail","bg_volume1","bg_volume2"};
                string[] column = new string[] { "id"};
                string[] dataColumn = new string[] { "=" };
                // The value is inlined as an SQL literal, so embedded single quotes are doubled:
                // a'b.wav becomes 'a''b.wav'.
                string[] dataValue = new string[] { "'" + workId.Replace("'", "''") + "'" };
                TimerTask_.title = System.IO.Path.GetFileNameWithoutExtension(workId);
                SQLiteDataReader reader =SqLiteFactory.GetInstance().ReadTable("works", dataItems, column, dataColumn, dataValue, "order by create_time desc");
                // Only the first row, the newest by create_time, supplies the title. If no row
                // matches, the title stays the file name set above.
                if (reader.Read())
                {
                    string title = reader.GetString(reader.GetOrdinal("title"));
                    TimerTask_.title = title;
                }
            }
       
        }

        /// <summary>
        /// Every list holds integers as item Content, and the Changed methods parse that Content
        /// back with int.Parse. Hours run 0–23 and minutes 0–59. Most boxes start at index 0 (value
        /// 0); comboBox2 and comboBox9 start at index 1, which is 1 minute.
        /// </summary>
        private void InitComboBox()
        {
            //pane1
            List<ComboBoxItem> h1 = new List<ComboBoxItem>();
            for (int i = 0; i < 24; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                h1.Add(item);
            }
            comboBox1.ItemsSource = h1;
            comboBox1.SelectedIndex = 0;
            List<ComboBoxItem> m1 = new List<ComboBoxItem>();
            for (int i = 0; i < 60; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                m1.Add(item);
            }
            comboBox2.ItemsSource = m1;
            comboBox2.SelectedIndex = 1;
            //panel2
            List<ComboBoxItem> h2 = new List<ComboBoxItem>();
            for (int i = 0; i < 24; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                h2.Add(item);
            }
            comboBox3.ItemsSource = h2;
            comboBox3.SelectedIndex = 0;
            List<ComboBoxItem> m2 = new List<ComboBoxItem>();
            for (int i = 0; i < 60; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                m2.Add(item);
            }
            comboBox4.ItemsSource = m2;
            comboBox4.SelectedIndex = 0;
            //panel4
            List<ComboBoxItem> h4 = new List<ComboBoxItem>();
            for (int i = 0; i < 24; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                h4.Add(item);
            }
            comboBox6.ItemsSource = h4;
            comboBox6.SelectedIndex = 0;
            List<ComboBoxItem> m4 = new List<ComboBoxItem>();
            for (int i = 0; i < 60; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                m4.Add(item);
            }
            comboBox7.ItemsSource = m4;
            comboBox7.SelectedIndex = 0;
            List<ComboBoxItem> h4_2 = new List<ComboBoxItem>();
            for (int i = 0; i < 24; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                h4_2.Add(item);
            }
            comboBox8.ItemsSource = h4_2;
            comboBox8.SelectedIndex = 0;
            List<ComboBoxItem> m4_2 = new List<ComboBoxItem>();
            for (int i = 0; i < 60; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                m4_2.Add(item);
            }
            comboBox9.ItemsSource = m4_2;
            comboBox9.SelectedIndex = 1;
            // comboBox11 is the interval in minutes for the time-window mode: the first loop adds
            // 0–59, the second 60–119, giving 120 items whose index equals their value.
            List<ComboBoxItem> m5_2 = new List<ComboBoxItem>();
            for (int i = 0; i < 60; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i;
                m5_2.Add(item);
            }
            for (int i = 0; i < 60; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = 60 +i;
                m5_2.Add(item);
            }
            comboBox11.ItemsSource = m5_2;
            comboBox11.SelectedIndex = 1;
            //panel3
            List<ComboBoxItem> t3 = new List<ComboBoxItem>();
            // Contents are i+1, so comboBox5 offers 1–5 plays and index 0 means 1.
            for (int i = 0; i < 5; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = i+1;
                t3.Add(item);
            }
            comboBox5.ItemsSource = t3;
            comboBox5.SelectedIndex = 0;
        }

        /// <summary>
        /// The tag comes from the radio button's DataContext. HideAllPanel first collapses every
        /// panel and resets the custom labels. A custom tag then gets a starting label, shows its
        /// panels and enables editing. Preset tags keep the button's own Content as the task text.
        /// Any exception, such as a null DataContext, is swallowed and leaves the task as it was.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rBtn = (sender as RadioButton);
                string tag = rBtn.DataContext.ToString();
                string content = rBtn.Content.ToString();
                HideAllPanel();
                if ("xx".Equals(tag))
                {
                    content = "每0小时1分播放1次";
                    xxRButton.Content = content;
                    pane1.Visibility = Visibility.Visible;
                    isEditRadioButton = true;
                }
                else if("***".Equals(tag))
                {
                    content = "每天0时0分播放";
                    panel3.Visibility = Visibility.Visible;
                    panel2.Visibility = Visibility.Visible;
                    xxxRButton.Content = content;
                    isEditRadioButton = true;
                }
                else if ("****".Equals(tag))
                {
                    content = "每天0时0分-0时1分间隔1分钟播放1次";
                    panel4.Visibility = Visibility.Visible;
                    panel5.Visibility = Visibility.Visible;
                    xxxxRButton.Content = content;
                    isEditRadioButton = true;
                }
                // Order matters: ChangeTimerTaskInfo resets every field to the preset. Each
                // Changed call must come after it, or the values already chosen in the combo boxes
                // and checkboxes would be lost when a custom mode is re-selected.
                ChangeTimerTaskInfo(tag, content);
                // 自定义方式按当前下拉框和星期的选择取值
                if ("xx".Equals(tag))
                {
                    xxChanged();
                }
                else if ("***".Equals(tag))
                {
                    xxxChanged();
                }
                else if ("****".Equals(tag))
                {
                    xxxxChanged();
                }
            }
            catch
            {

            }
      
        }

        /// <summary>
        /// Resets the task to a 5-minute interval, then applies the preset for the tag. "10", "30"
        /// and "60" are interval mode (10 min, 30 min, 1 h). "9", "12", "pm5" and "pm10" are daily
        /// mode (type "1") at 9, 12, 17 and 22 o'clock. The custom tags seed values that the
        /// following Changed call replaces. An unknown tag keeps the 5-minute default, and days is
        /// always cleared to "".
        /// </summary>
        private void ChangeTimerTaskInfo(string dd, string content)
        {
            TimerTask_.type = "0";
            TimerTask_.hour = 0;
            TimerTask_.minute = 5;
            TimerTask_.hour2 = 0;
            TimerTask_.minute2 = 0;
            TimerTask_.times = 1;
            TimerTask_.status = true;
            TimerTask_.indexRButton = dd;
            TimerTask_.days = "";
            TimerTask_.content = content;
            if ("10".Equals(dd))
            {
                TimerTask_.minute = 10;
            }
            else if ("30".Equals(dd))
            {
                TimerTask_.minute = 30;
            }
            else if ("60".Equals(dd))
            {
                TimerTask_.minute = 0;
                TimerTask_.hour = 1;
            }
            else if ("9".Equals(dd))
            {
                TimerTask_.type = "1";
                TimerTask_.hour = 9;
                TimerTask_.minute = 0;
                TimerTask_.times = 1;
            }
            else if ("12".Equals(dd))
            {
                TimerTask_.type = "1";
                TimerTask_.hour = 12;
                TimerTask_.minute = 0;
                TimerTask_.times = 1;
            }
            else if ("pm5".Equals(dd))
            {
                TimerTask_.type = "1";
                TimerTask_.hour = 17;
                TimerTask_.minute = 0;
                TimerTask_.times = 1;
            }
            else if ("pm10".Equals(dd))
            {
                TimerTask_.type = "1";
                TimerTask_.hour = 22;
                TimerTask_.minute = 0;
                TimerTask_.times = 1;
            }
            else if ("xx".Equals(dd))
            {
                TimerTask_.type = "0";
                TimerTask_.hour = 0;
                TimerTask_.minute = 1;
                TimerTask_.times = 1;
            }
            else if ("***".Equals(dd))
            {
                TimerTask_.type = "1";
                TimerTask_.hour = 0;
                TimerTask_.minute = 1;
                TimerTask_.times = 1;
            }
            else if ("****".Equals(dd))
            {
                // times is not set here, so it stays 1 from the reset until xxxxChanged computes
                // it.
                TimerTask_.type = "2";
                TimerTask_.hour = 0;
                TimerTask_.minute = 1;
                TimerTask_.hour2 = 0;
                TimerTask_.minute2 = 1;
            }
        }

        /// <summary>
        /// Restores the placeholder labels so a description built for one custom mode does not
        /// remain once another mode is chosen.
        /// </summary>
        private void HideAllPanel()
        {
            pane1.Visibility = Visibility.Collapsed;
            panel3.Visibility = Visibility.Collapsed;
            panel2.Visibility = Visibility.Collapsed;
            panel4.Visibility = Visibility.Collapsed;
            panel5.Visibility = Visibility.Collapsed;
            xxRButton.Content = "每X小时X分播放1次";
            xxxRButton.Content= "每天*时*分播放";
            xxxxRButton.Content = "每天*时*分-*时*分间隔X分钟播放1次"; 
        }

        private void RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            xxChanged();
        }

        private void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            xxChanged();
        }

        /// <summary>
        /// Interval mode. With hour 1 and minute 30 the label and content become "每1小时30分播放1次" and
        /// the task stores hour 1, minute 30. A null SelectedItem throws inside the try and is
        /// ignored.
        /// </summary>
        private void xxChanged()
        {
            try
            {
                if (!isEditRadioButton)
                {
                    return;
                }
                string hStr = (comboBox1.SelectedItem as ComboBoxItem).Content.ToString();
                string miStr = (comboBox2.SelectedItem as ComboBoxItem).Content.ToString();
                string content = "每" + hStr + "小时" + miStr + "分播放1次";
                xxRButton.Content = content;
                TimerTask_.hour = int.Parse(hStr);
                TimerTask_.minute = int.Parse(miStr);
                TimerTask_.content = content;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Daily mode (type "1"). It reads the time from comboBox3 and comboBox4 and the play count
        /// from comboBox5, and builds the weekday text from the checked boxes in panel3.
        /// </summary>
        private void xxxChanged()
        {
            try
            {
                if (!isEditRadioButton)
                {
                    return;
                }
                string hStr = (comboBox3.SelectedItem as ComboBoxItem).Content.ToString();
                string miStr = (comboBox4.SelectedItem as ComboBoxItem).Content.ToString();
                string ciStr = (comboBox5.SelectedItem as ComboBoxItem).Content.ToString();
                // Each checked box adds its label without "周", followed by "、". With boxes
                // labelled 周一 and 周三 checked, the string grows to "周一、三、" and the Substring below
                // trims it to "周一、三".
                string everyDay = "周";
                for (int i = 0; i < panel3.Children.Count; i++)
                {
                    UIElement element = panel3.Children[i];
                    if (element is CheckBox)
                    {
                        CheckBox cBox = (CheckBox)element;
                        if (cBox.IsChecked == true)
                        {
                            everyDay += cBox.Content.ToString().Replace("周", "") + "、";
                        }
                    }
                }
                // With no box checked everyDay is just "周", and this leaves "", so the content
                // starts directly with the hour.
                everyDay = everyDay.Substring(0, everyDay.Length - 1);
                // Seven days checked in order collapse to "每天" (every day); the next Replace
                // removes a trailing "全选" (select-all) entry.
                everyDay = everyDay.Replace("周一、二、三、四、五、六、日", "每天");
                everyDay = everyDay.Replace("、全选", "");
                string content = everyDay + hStr + "时" + miStr + "分播放";
                xxxRButton.Content = content;
                TimerTask_.type = "1";
                TimerTask_.hour = int.Parse(hStr);
                TimerTask_.minute = int.Parse(miStr);
                TimerTask_.times = int.Parse(ciStr);
                TimerTask_.days = everyDay;
                TimerTask_.content = content;
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Time-window mode (type "2"). It plays repeatedly between a start time (comboBox6/7) and
        /// an end time (comboBox8/9), with the gap in minutes from comboBox11 and weekdays from
        /// panel5. The day text is built the same way as in xxxChanged.
        /// </summary>
        private void xxxxChanged()
        {
            try
            {
                if (!isEditRadioButton)
                {
                    return;
                }
                string hStr = (comboBox6.SelectedItem as ComboBoxItem).Content.ToString();
                string miStr = (comboBox7.SelectedItem as ComboBoxItem).Content.ToString();
                string hStr2 = (comboBox8.SelectedItem as ComboBoxItem).Content.ToString();
                string miStr2 = (comboBox9.SelectedItem as ComboBoxItem).Content.ToString();
                string ciStr2 = (comboBox11.SelectedItem as ComboBoxItem).Content.ToString();
                string everyDay = "周";
                for (int i = 0; i < panel5.Children.Count; i++)
                {
                    UIElement element = panel5.Children[i];
                    if (element is CheckBox)
                    {
                        CheckBox cBox = (CheckBox)element;
                        if (cBox.IsChecked == true)
                        {
                            everyDay += cBox.Content.ToString().Replace("周", "") + "、";
                        }
                    }
                }
                everyDay = everyDay.Substring(0, everyDay.Length - 1);
                everyDay = everyDay.Replace("周一、二、三、四、五、六、日", "每天");
                everyDay = everyDay.Replace("、全选", "");
                string content = everyDay + hStr + "时" + miStr + "分-" + hStr2 + "时" + miStr2 + "分间隔" + ciStr2 + "分钟播放1次";
                xxxxRButton.Content = content;
                TimerTask_.type = "2";
                TimerTask_.hour = int.Parse(hStr);
                TimerTask_.minute = int.Parse(miStr);
                TimerTask_.hour2 = int.Parse(hStr2);
                TimerTask_.minute2 = int.Parse(miStr2);
                //计算播放次数
                TimeSpan daysTimeSpan1 = new TimeSpan(TimerTask_.hour2, TimerTask_.minute2, 0);
                TimeSpan daysTimeSpan2 = new TimeSpan(TimerTask_.hour, TimerTask_.minute, 0);
                var tsDays = daysTimeSpan1.Subtract(daysTimeSpan2);
                TimerTask_.days = everyDay;
                TimerTask_.Interval = int.Parse(ciStr2);
                TimerTask_.times = (int)tsDays.TotalSeconds / (audioLen + int.Parse(ciStr2) * 60) + 1;
                TimerTask_.content = content;
            }
            catch(Exception e)
            {

            }
        }

        private void comboBox3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            xxxChanged();
        }

        /// <summary>
        /// Ticks every CheckBox in panel3, including the select-all box if it sits in that panel.
        /// </summary>
        private void AllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < panel3.Children.Count; i++)
                {
                    UIElement element = panel3.Children[i];
                    if (element is CheckBox)
                    {
                        ((CheckBox)element).IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
           
        }

        private void AllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

            try
            {
                for (int i = 0; i < panel3.Children.Count; i++)
                {
                    UIElement element = panel3.Children[i];
                    if (element is CheckBox)
                    {
                        ((CheckBox)element).IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// States of panel3's children are captured into bs by child index before AllCheckBox is
        /// unchecked, because that can clear every box through AllCheckBox_Unchecked. The second
        /// loop then writes the captured states back to every child except the last, and xxxChanged
        /// rebuilds the text.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            bool[] bs = new bool[panel3.Children.Count];
            for (int i = 0; i < panel3.Children.Count; i++)
            {
                UIElement element = panel3.Children[i];
                if (element is CheckBox)
                {
                    CheckBox cBox = (CheckBox)element;
                    if (cBox.IsChecked == true)
                    {
                        bs[i] = true;
                    }
                    else
                    {
                        bs[i] = false;
                    }
                }
            }
            AllCheckBox.IsChecked = false;
            for (int i = 0; i < panel3.Children.Count-1; i++)
            {
                UIElement element = panel3.Children[i];
                if (element is CheckBox)
                {
                    CheckBox cBox = (CheckBox)element;
                    if (bs[i] == true)
                    {
                        cBox.IsChecked = true;
                    }
                    else
                    {
                        cBox.IsChecked = false;
                    }
                }
            }
            xxxChanged();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            xxxChanged();
        }

        /// <summary>
        /// panel5's checkboxes feed the time-window mode, so both their checked and unchecked
        /// events rebuild it.
        /// </summary>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            xxxxChanged();
        }

        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {
            xxxxChanged();
        }

        /// <summary>
        /// Same as AllCheckBox_Checked, but for the weekday boxes of the time-window mode in
        /// panel5.
        /// </summary>
        private void AllCheckBox2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < panel5.Children.Count; i++)
                {
                    UIElement element = panel5.Children[i];
                    if (element is CheckBox)
                    {
                        ((CheckBox)element).IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void AllCheckBox2_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < panel5.Children.Count; i++)
                {
                    UIElement element = panel5.Children[i];
                    if (element is CheckBox)
                    {
                        ((CheckBox)element).IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void comboBox6_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            xxxxChanged();
        }

        /// <summary>
        /// A false DialogResult tells the caller nothing was saved.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Only type "2" is validated. Start and end are compared as minutes since midnight, e.g.
        /// 8:30 gives 510 and 8:00 gives 480, so that pair is rejected. The method then applies the
        /// multi-group and status choices and rewrites the whole list in task.txt. Any exception is
        /// shown in a message box, and the window stays open.
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ("2".Equals(TimerTask_.type))
                {
                    int startM = TimerTask_.hour * 60 + TimerTask_.minute;
                    int endM = TimerTask_.hour2 * 60 + TimerTask_.minute2;
                    if (startM >= endM)
                    {
                        MessageBox.Show("结束时间必须大于开始时间");
                        return;
                    }
                }
                TimerTask_.isDelete = 0;
                TimerTask_.isMulti = 0;
                if (duodianCBox.IsChecked == true)
                {
                    TimerTask_.isMulti = 1;
                    TimerTask_.groups = groupTb.Text.Trim();
                }
                if (TimerTask_.isMulti == 1)
                {
                    // Multi-group tasks get their group list prefixed to the title, e.g. groups
                    // "A;B" turn title T into "【总部任务:A;B】T".
                    TimerTask_.title = "【总部任务:" + TimerTask_.groups + "】" + TimerTask_.title.Trim();
                }
                TimerTask_.status = false;
                if (stopCBox.IsChecked == true)
                {
                    TimerTask_.status = true;
                }
                string path = System.IO.Path.Combine(Config.commonApplicationData, "timer\\task.txt");
                string jsonStr = TxtUtil.TxtRead(path);
                List<TimerTask> timerTasks = new List<TimerTask>();
                // A missing or blank file starts an empty list, so the first task creates the
                // list.
                if (!string.IsNullOrWhiteSpace(jsonStr))
                {
                    timerTasks = JsonConvert.DeserializeObject<List<TimerTask>>(jsonStr);
                }
                if (string.IsNullOrWhiteSpace(_id))
                {
                    // Format "N" gives 32 hex digits with no hyphens.
                    TimerTask_.id = Guid.NewGuid().ToString("N");
                    timerTasks.Add(TimerTask_);

                }
                else
                {
                    TimerTask_.id = _id;

                    // Replacing at the found index keeps the task's position in the list. If no
                    // stored task has _id, index stays -1, RemoveAt throws, and the catch reports
                    // it without writing the file.
                    int index = -1;
                    for (int i = 0; i < timerTasks.Count;i++)
                    {
                        TimerTask temp = timerTasks[i];
                        if (_id.Equals(temp.id))
                        {
                            index = i;
                            break;
                        }
                    }
                    timerTasks.RemoveAt(index);
                    timerTasks.Insert(index, TimerTask_);
                }
                string JsonStr = JsonConvert.SerializeObject(timerTasks);
                TxtUtil.Write(path, JsonStr);
                // DialogResult is set before Close so the caller's ShowDialog returns true. The
                // saved task is then sent to listeners registered for the "AddTime" token.
                this.DialogResult = true;
                sing_broadcast.Messenger.Default.Send(TimerTask_, "AddTime");
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
          
        }

        /// <summary>
        /// The multi-group checkbox is shown only when App.isCanOffLine is true and the subVersion
        /// setting equals "多店版". isFirstLoad is armed before IsChecked is assigned, so the Checked
        /// event that assignment raises is consumed. When _isMulti is false, no Checked event needs
        /// consuming.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_isMulti)
                {
                    isFirstLoad = true;
                }
                if (!elteNia.App.isCanOffLine || !"多店版".Equals(elteNia.Properties.Settings.Default.subVersion))
                {
                    duodianCBox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    duodianCBox.Visibility = Visibility.Visible;
                    groupTb.Text = _groups;
                }
                duodianCBox.IsChecked = _isMulti;
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds the group list once from group.json and opens the popup. With no preselected
        /// groups every group starts ticked. Otherwise a group is ticked when its title appears
        /// anywhere in _groups, as a substring test.
        /// </summary>
        private void duodianCBox_Checked(object sender, RoutedEventArgs e)
        {
           try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    return;
                }
                if (groupChecks == null)
                {
                    string strGroup = JsonFileHelper.Read(System.IO.Path.Combine(Config.commonApplicationData, "group.json"));
                    var groups = JsonConvert.DeserializeObject<List<Group>>(strGroup);
                    // A null deserialization returns without opening the popup, and groupChecks
                    // stays null, so the next check tries again.
                    if (groups == null)
                    {
                        return;
                    }
                    groupChecks = new ObservableCollection<GroupCheck>();
                    foreach(var group in groups)
                    {
                        GroupCheck groupCheck = new GroupCheck();
                        groupCheck.Title = group.Title;
                        if (string.IsNullOrWhiteSpace(_groups))
                        {
                            groupCheck.IsCheck = true;
                        }
                        else
                        {
                            if (_groups.Contains(group.Title))
                            {
                                groupCheck.IsCheck = true;
                            }
                            else
                            {
                                groupCheck.IsCheck = false;
                            }
                        }
                        groupChecks.Add(groupCheck);
                    }
                }
                groupDataGrid.ItemsSource = groupChecks;
                MyPopup.IsOpen = true;
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Clearing the text drops the group choice; OkBtn_Click then leaves isMulti at 0 because
        /// the box is unchecked.
        /// </summary>
        private void duodianCBox_Unchecked(object sender, RoutedEventArgs e)
        {
            groupTb.Text = "";
            MyPopup.IsOpen = false;
        }

        private void MyPopup_Closed(object sender, EventArgs e)
        {
        }

        private void cancelBtn_Click2(object sender, RoutedEventArgs e)
        {
            this.MyPopup.IsOpen = false;
        }

        /// <summary>
        /// Joins the ticked titles with ";", e.g. "A;B". With none ticked the text becomes a single
        /// space, which the Trim in OkBtn_Click turns into an empty groups value.
        /// </summary>
        private void okBtn_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                string groups = "";
                foreach (var group in groupChecks)
                {
                    if (group.IsCheck)
                    {
                        groups += group.Title + ";";
                    }
                }
                if (groups.Length > 0)
                {
                    groups = groups.Substring(0, groups.Length - 1);
                }
                else
                {
                    groups = " ";
                }
                groupTb.Text = groups;
                MyPopup.IsOpen = false;
            }
            catch(Exception ex)
            {

            }
        }
    }
}
