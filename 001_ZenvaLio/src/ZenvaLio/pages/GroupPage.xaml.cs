/*
 * Lets the user maintain a list of groups in a data grid and save them as JSON. The constructor
 * loads group.json into the collection bound to the grid. The add, delete and rename handlers
 * change that collection in memory and refresh the grid, and only the apply button writes it back
 * to the file and sends the "groupChange" message. A flag set on selection change makes the next
 * text change return early, so loading a title into the text box doesn't write it back.
 */
using ZenvaLio.model;
using ZenvaLio.util;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenvaLio.pages {
    /// <summary>
    /// GroupPage.xaml 的交互逻辑
    /// </summary>
    public partial class GroupPage : Page {

        /// <summary>
        /// Shared by every handler; stays null when the file yields nothing, until the add button
        /// creates it.
        /// </summary>
        private ObservableCollection<Group> li; //数据源  

        /// <summary>
        /// Set when a selection loads its title into curGroupTitle, then cleared by the text change
        /// that follows.
        /// </summary>
        private bool isDataGrid_SelectionChanged;
        public GroupPage() {
            InitializeComponent();
            InitData();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            try {
                if (li == null) {
                    li = new ObservableCollection<Group>();
                   
                }
                // The number is the current count plus one, so with 3 groups the new title is
                // "分组4"; it is not checked against existing titles.
                int groupNo = li.Count;
                groupNo++;
                li.Add(new Group() {
                    Title = string.Format("分组{0}", groupNo),
                    CreateTime = DateTime.Now.ToString("g")
                });
                // Clearing ItemsSource first makes the grid rebind, which is needed when li was
                // only just created.
                dataGrid.ItemsSource = null;
                this.dataGrid.ItemsSource = li;
                dataGrid.Items.Refresh();
            } catch {
            }

        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            try {

                // SelectedIndex is used directly as the position in li, since the grid shows li in
                // order.
                Int32 itemIndex = dataGrid.SelectedIndex;
                li.RemoveAt(itemIndex);
                dataGrid.Items.Refresh();
            } catch {
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                isDataGrid_SelectionChanged = true;
                // When the selection is cleared AddedItems is empty, the indexer throws, and the
                // catch leaves the text box and panel unchanged.
                Group group = e.AddedItems[0] as Group;
                curGroupTitle.Text = group.Title;

                EditStackPanel.IsEnabled = true;
            } catch {
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e) {
            try {
                #region 判断该用户离线授权是否已经到期
                // These checks run only when isCanOffLine is false; then the user must be
                // registered and the verification reply must contain "success".
                if (!elteNia.App.isCanOffLine) {
                    if (!elteNia.Properties.Settings.Default.isRegistered) {
                        MessageBox.Show("未注册用户不能使用分组管理");
                        return;
                    }
                    string websiteMsg = elteNia.util.OperateHttpWeb.Verification();
                    if (elteNia.Properties.Settings.Default.isRegistered && websiteMsg.IndexOf("success") == -1) {
                        MessageBox.Show("您已经退出登录，请重新注册");
                        return;
                    }
                }
                #endregion

                // An empty list is never saved.
                if (li == null || li.Count < 1) {
                    msgTB.Text = "必须维护至少一个分组";
                    return;
                }

                String objStr = Newtonsoft.Json.JsonConvert.SerializeObject(li);

                // Overwrites the same file that InitData reads.
                JsonFileHelper.Write(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "group.json"), objStr);
                msgTB.Text = "应用成功";
                sing_broadcast.Messenger.Default.Send<int>(1, "groupChange");
            } catch (Exception ex) {
                msgTB.Text = ex.Message;
            }

        }

        #region logic
        private void Page_Loaded(object sender, RoutedEventArgs e) {
        }

        private void InitData() {
            try {
                string groupData = JsonFileHelper.Read(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "group.json"));
                // Returns null for empty file content, which leaves the grid unbound.
                li = JsonConvert.DeserializeObject<ObservableCollection<Group>>(groupData);

                if (li == null) {
                    return;
                }
                dataGrid.ItemsSource = li;
                dataGrid.Items.Refresh();
            } catch {
            }
        }
        #endregion

        private void curGroupTitle_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                if (isDataGrid_SelectionChanged) {
                    isDataGrid_SelectionChanged = false;
                    return;
                }
                int itemIndex = dataGrid.SelectedIndex;
                li.ElementAt(itemIndex).Title = curGroupTitle.Text.Trim();
                dataGrid.Items.Refresh();
                // Re-selects the edited row after the refresh.
                dataGrid.SelectedIndex = itemIndex;
            } catch {
            }
        }
    }
}
