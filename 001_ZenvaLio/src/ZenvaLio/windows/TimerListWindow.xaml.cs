/*
 * Lists scheduled timer tasks and lets the user delete them. On load, the JSON list in
 * timer\task.txt under the common application data folder is deserialized into _li, the collection
 * bound to the grid. Selecting a row looks up the linked works record in SQLite and shows its
 * ptext. Deleting re-reads the file, removes the task, refills _li, writes the list back and sends
 * a DeleteTime message carrying the removed task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenvaLio.model;
using Newtonsoft.Json;

namespace ZenvaLio.windows
{
    /// <summary>
    /// TimerListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TimerListWindow : Window
    {
        /// <summary>
        /// Backs dataGrid; delete clears and refills this same collection instead of replacing it,
        /// so the ItemsSource set in Window_Loaded stays valid.
        /// </summary>
        private ObservableCollection<TimerTask> _li;
        public TimerListWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 表格点击 显示相关文案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            try
            {
                TimerTask m = dataGrid.SelectedItem as TimerTask;

                if (m == null)
                {
                    return;
                }
                string workId = m.workId;
                string[] cols = { "id", "title", "type", "create_time", "status", "oss_key", "voice_name", "speed", "volume", "pitch", "rdn", "ptext", "bg_music", "detail", "bg_volume1", "bg_volume2" };

                string[] where_k = { "id" };
                string[] where_kh = { "=" };
                // Single quotes are doubled so the id fits inside a SQL string literal, and a null
                // workId becomes empty; ab'c becomes 'ab''c'.
                string[] where_v = { "'" + (workId ?? "").Replace("'", "''") + "'" };

                var r = elteNia.sqlLite.SqLiteFactory.GetInstance().ReadTable("works", cols, where_k, where_kh, where_v, "order by create_time desc");
                // Only the first row is read, which under the descending order is the newest
                // match; any failure, such as a non-string ptext, leaves the text box unchanged.
                if (r.Read())
                {
                    string ptext = (string)r["ptext"];
                    textBox.Text = ptext;
                }
            }
            catch (Exception ex)
            {
            }


        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 读取计划列表，开始展示
            String timerl_str = elteNia.util.TxtUtil.TxtRead(Aliyun.OSS.Samples.Config.commonApplicationData + "\\timer\\task.txt");
            List<TimerTask > tasklist = new List<TimerTask>();
            // An empty or blank read keeps the empty list, so the grid shows no rows.
            if (!string.IsNullOrWhiteSpace(timerl_str))
            {
                tasklist = JsonConvert.DeserializeObject<List<TimerTask>>(timerl_str);
            }
            // The collection is created only once, so a repeated Loaded event appends the file's
            // tasks to the existing items.
            if (_li == null)
            {
                _li = new ObservableCollection<TimerTask>();
            }
            foreach (TimerTask task in tasklist)
            {
                _li.Add(task);
            }
            dataGrid.ItemsSource = _li;
        }

        /// <summary>
        /// 点击了删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TimerTask m = dataGrid.SelectedItem as TimerTask;
                if (m == null)
                {
                    MessageBox.Show("请先选择要删除的列");
                    return;
                }
                // 保存到文件
                String timerl_str = elteNia.util.TxtUtil.TxtRead(Aliyun.OSS.Samples.Config.commonApplicationData + "\\timer\\task.txt");
                List<TimerTask> tasklist = new List<TimerTask>();
                if (!string.IsNullOrWhiteSpace(timerl_str))
                {
                    tasklist = JsonConvert.DeserializeObject<List<TimerTask>>(timerl_str);
                }

                foreach (TimerTask task in tasklist)
                {
                    // Removing inside foreach works only because the loop breaks at once;
                    // continuing would make the enumerator throw. Only the first task with a
                    // matching id is removed, and none if no id matches.
                    if (task.id.Equals(m.id))
                    {
                        tasklist.Remove(task);
                        break;
                    }
                }
                _li.Clear();
                for(int i = 0; i < tasklist.Count; i++)
                {
                    TimerTask x = tasklist.ElementAt(i);
                    _li.Add(x);
                }
                dataGrid.Items.Refresh();
                // The list is written back, so the file and the grid keep the same tasks.
                string jstr = JsonConvert.SerializeObject(tasklist);
                // The file is written before the DeleteTime message is sent, so if the write
                // throws, the message is never sent and the empty catch hides the error.
                elteNia.util.TxtUtil.Write(Aliyun.OSS.Samples.Config.commonApplicationData + "\\timer\\task.txt", jstr);
                // 定时任务页也删除（停止定时）
                sing_broadcast.Messenger.Default.Send(m, "DeleteTime");

            }
            catch (Exception ex)
            {
            }
        }

    }
    }
