/*
 * Lists registered clients in a data grid, filters them by a group tree built from group.json, and
 * lets the user assign groups to the selected client. Client data comes from the /allRegisters API
 * on a thread-pool thread, first at page load and then every 60 seconds. Each time, the grid,
 * DataContext and collection view are replaced on the UI thread, and the current filter is applied
 * again. Selecting a tree item stores its header in curSelected and reapplies a GroupsFilter2
 * predicate. The group popup edits groupChecks, whose ticked titles become the client's ';'-joined
 * group list, which is sent to /Register in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Newtonsoft.Json;
using ZenvaLio.model;
using ZenvaLio.util;
using Aliyun.OSS.Samples;
using System.IO;
using System.Collections.ObjectModel;
using elteNia.api;
using elteNia.util;
using ZenvaLio.Quartz;
using sing_broadcast;

namespace ZenvaLio.pages
{
    /// <summary>
    /// ClientPage.xaml 的交互逻辑
    /// </summary>
    public partial class ClientPage : Page
    {
 
        private System.Windows.Threading.DispatcherTimer mDataTimer;
        /// <summary>
        /// Replaced by each fetch; an empty collection stands in when the API result deserializes
        /// to null.
        /// </summary>
        private ObservableCollection<Client> li;

        /// <summary>
        /// Rebuilt by initGroups with one unticked entry per group, then reused by the popup.
        /// </summary>
        private ObservableCollection<GroupCheck> groupChecks;
        /// <summary>
        /// The filter key; this initial value is the one GroupsFilter2 treats as showing every
        /// client.
        /// </summary>
        private string curSelected = "所有终端";
        /// <summary>
        /// Set only when a fetch reaches the UI thread; filterData depends on it.
        /// </summary>
        private ListCollectionView view;
     
        public ClientPage()
        {
            InitializeComponent();
            // Subscribes groupChange, which only rebuilds the group tree, through Messenger under
            // the groupChange name.
            Messenger.Default.Register<int>(1, new Action<int>(this.groupChange), "groupChange");
         
        }

        private void groupChange(int obj) {
            this.initGroups();

        }
 
        /**
         * 行选择改变
         */
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /**
         * 加载行、添加行号
         */
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Shows a 1-based row number in the row header.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
        /**
         * 双击
         */
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
        /**
         * 删除
         */
        private void deleteHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = MessageBox.Show("", "", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    MessageBox.Show("mm");
                }
            }
            catch { }
        }
        /**
         * 设置分组
         */
        private void stopHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Group editing requires the offline flag.
                if (!elteNia.App.isCanOffLine)
                {
                    MessageBox.Show("请先插入加密狗");
                    return;
                }
                this.MyPopup.IsOpen = true;
                var nowGroups = (this.dataGrid.SelectedItem as Client).groups;
                if (!string.IsNullOrWhiteSpace(nowGroups))
                {
                    foreach (var g in groupChecks)
                    {
                        // A group is ticked when its title equals one of the client's
                        // ';'-separated entries. For example, "A;B" ticks A and B only.
                        if (nowGroups.Split(';').Contains(g.Title))
                        {
                            g.IsCheck = true;
                        }
                        else
                        {
                            g.IsCheck = false;
                        }
                    }
                }
                else
                {
                    // A client with no groups gets every box unticked.
                    foreach (var g in groupChecks)
                    {
                        g.IsCheck = false;
                    }
                }
                // Resetting ItemsSource and refreshing makes the grid redraw the changed IsCheck
                // values.
                this.groupDataGrid.ItemsSource = null;
                this.groupDataGrid.ItemsSource = groupChecks;
                this.groupDataGrid.Items.Refresh();
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// 页面加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Groups load synchronously first, then the timer starts, and the first client fetch
            // runs off the UI thread.
            this.initGroups();
            this.StartTime();
            Action action = () =>
            {
                this.initClient();
            };
            action.BeginInvoke(null, null);
        }
        /// <summary>
        /// 过滤后，改变触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void view_CurrentChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        private void StartTime()
        {
            try
            {
                // The timer is created only once, even if the page loads again.
                if (mDataTimer == null)
                {
                    mDataTimer = new System.Windows.Threading.DispatcherTimer();
                    mDataTimer.Tick += new EventHandler(GetClients);
                    // DispatcherTimer ticks on the UI thread, so each timed refresh hands its HTTP
                    // request to a thread-pool thread, as the first load does.
                    mDataTimer.Interval = TimeSpan.FromSeconds(60);
                    mDataTimer.Start();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetClients(object sender, EventArgs e) {
            Action action = () =>
            {
                this.initClient();
            };
            action.BeginInvoke(null, null);
        }

        private void initClient() {
            try
            {
                string machineCode = OperateHttpWeb.getRegisterMachineCode();
                string registerCode = elteNia.Properties.Settings.Default.RegisterCode;
                string apiUrl = "/allRegisters";
                Dictionary<string, string> apiParams = new Dictionary<string, string>();
                apiParams.Add("MachineCode", machineCode);
                apiParams.Add("RegisterCode", registerCode);
                apiParams.Add("shopName", "");
                apiParams.Add("group", "");
                bool isSelfAPI = false;
                //自建API不需要验证权限
                if (!String.IsNullOrWhiteSpace(elteNia.App.GetAppConfig().ApplicationServerUrl))
                {
                    isSelfAPI = true;
                }
                // The HTTP call runs on the calling thread, which is a thread-pool thread in both
                // callers.
                var apiResult = ApiUtil.get(apiUrl, apiParams, isSelfAPI);
                li = JsonConvert.DeserializeObject<ObservableCollection<Client>>(apiResult);
                // A null result clears the grid rather than leaving old rows.
                if (li == null)
                {
                    li = new ObservableCollection<Client>();
                }
                // Controls may be touched only on the dispatcher; SystemIdle priority runs this
                // after other pending UI work.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                        new Action(() =>
                        {
                            this.dataGrid.ItemsSource = null;
                            this.dataGrid.ItemsSource = li;
                            this.dataGrid.Items.Refresh();
                            this.DataContext = li;

                            // A new collection gets a new default view with no filter, so
                            // filterData must run again or every client would show.
                            this.view = (ListCollectionView)CollectionViewSource.GetDefaultView(li);
                            // The handler is attached to each new view, once per fetch.
                            this.view.CurrentChanged += new EventHandler(view_CurrentChanged);
                            this.view_CurrentChanged(this, null);
                            this.filterData();
                        }));
            }
            catch {
                
            }
        }
        /// <summary>
        /// 初始化分组
        /// </summary>
        private void initGroups() {
            try
            {
                var groups = JsonConvert.DeserializeObject<List<Group>>(ZenvaLio.util.JsonFileHelper.Read(System.IO.Path.Combine(Config.commonApplicationData, "group.json")));
                // When group.json gives null, the tree and groupChecks keep their previous
                // contents.
                if (groups==null)
                {
                    return;
                }
                // Both the tree and groupChecks are rebuilt from scratch, so removed groups
                // disappear from both.
                this.gropsTree.Items.Clear();
                groupChecks = new ObservableCollection<GroupCheck>();
                foreach (var g in groups)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.Header = g.Title;
                    // Every tree item shares one handler, which filters by the item's header text.
                    item.Selected += new RoutedEventHandler(TreeViewItem_Selected);
                    gropsTree.Items.Add(item);

                    GroupCheck gc = new GroupCheck();
                    gc.Title = g.Title;
                    gc.IsCheck = false;
                    groupChecks.Add(gc);
                }
            }
            catch
            {
                
            }
        }

        private void gropsTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.initGroups();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.initGroups();
        }
        /// <summary>
        /// 树形菜单选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.TreeViewItem item = sender as System.Windows.Controls.TreeViewItem;
                curSelected = item.Header.ToString();
                this.filterData();
                // Marks the Selected event handled so it stops bubbling to parent items.
                e.Handled = true;
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// 数据过滤
        /// </summary>
        private void filterData() {
            // Captures the current key in a new filter. Assigning Filter makes the view test every
            // item again.
            GroupsFilter2 f = new GroupsFilter2(curSelected);
            this.view.Filter = new Predicate<object>(f.FilterItem);
        }

        private void MyPopup_Closed(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 分组确认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string checks = "";
                foreach (var g in groupChecks)
                {
                    if (g.IsCheck)
                    {
                        checks = checks + g.Title + ";";
                    }
                }
                // Drops the trailing ';', so ticking A and B gives "A;B". With nothing ticked a
                // single space is stored, which FilterItem counts as ungrouped because it is
                // whitespace.
                if (checks.Length > 0)
                {
                    checks = checks.Substring(0, checks.Length - 1);
                }
                else
                {
                    checks = " ";
                }
                int index = this.dataGrid.SelectedIndex;
                // The selected client is captured here, so the background request sends this
                // client's values.
                Client data = this.dataGrid.SelectedItem as Client;
                // The grid is updated locally at once, before the server call.
                data.groups = checks;
                //更新
                this.dataGrid.Items.Refresh();
                this.dataGrid.SelectedIndex = index;
                this.MyPopup.IsOpen = false;

                // Sends the updated groups to /Register on a thread-pool thread, and the reply is
                // not used.
                Action action = () =>
                {
                    string apiUrl = "/Register";
                    Dictionary<string, string> apiParams = new Dictionary<string, string>();
                    apiParams.Add("MachineCode", data.machineCode);
                    apiParams.Add("RegisterCode", data.registerCode);
                    apiParams.Add("name", data.name);
                    apiParams.Add("group", data.groups);
                    bool isSelfAPI = false;
                    //自建API不需要验证权限
                    if (!String.IsNullOrWhiteSpace(elteNia.App.GetAppConfig().ApplicationServerUrl))
                    {
                        isSelfAPI = true;
                    }
                    var apiResult = ApiUtil.get(apiUrl, apiParams, isSelfAPI);
                };
                action.BeginInvoke(null, null);
            }
            catch
            {

            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.MyPopup.IsOpen = false;
        }
    }
    /**
     * 数据过滤
     */
    public class GroupsFilter2
    {
        /// <summary>
        /// The tree header the view is filtered by.
        /// </summary>
        private string filter;

        public GroupsFilter2(string filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// Non-Client items are always hidden. 所有终端 shows all clients, 未分组终端 shows clients with
        /// blank groups, and 已分组终端 shows clients with any group.
        /// </summary>
        internal bool FilterItem(object obj)
        {
            try
            {
                Client client = obj as Client;
                if (client == null)
                {
                    return false;
                }
                if ("所有终端".Equals(this.filter))
                {
                    return true;
                }
                if (string.IsNullOrWhiteSpace(client.groups) && "未分组终端".Equals(this.filter))
                {
                    return true;
                }
                if (!string.IsNullOrWhiteSpace(client.groups) && "已分组终端".Equals(this.filter))
                {
                    return true;
                }
                // Any other key shows only clients whose group list holds the selected title.
                if (!string.IsNullOrWhiteSpace(client.groups))
                {
                    if (client.groups.Split(';').Contains(this.filter))
                    {
                        return true;
                    }
                    // A client whose list lacks the key is hidden, and so is a client with blank
                    // groups under any other key.
                    return false;
                }
                return false;
            }
            catch
            {

            }
            // Reached only when an exception is caught, and it hides the item.
            return false;
        }
    }
}
