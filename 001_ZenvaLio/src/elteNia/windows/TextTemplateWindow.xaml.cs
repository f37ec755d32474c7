/*
 * Template picker. On load it reads every file in the txt folder of the shared data directory and
 * decrypts each one except "我的.txt" with AESUtil. It replaces a fixed placeholder with the shop
 * name from shop.txt, then splits each file on blank lines into TextTemplate rows whose type is
 * the file name. All rows sit in one ObservableCollection shown through its default
 * ListCollectionView, which the radio buttons and query box filter by type and keyword. OK returns
 * the chosen text in TemplateContent with DialogResult true. Deleting a row rewrites that type's
 * file, encrypting it again unless the type is "我的".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using elteNia.model;
using elteNia.util;

namespace elteNia.windows
{
    /// <summary>
    /// TextTemplateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TextTemplateWindow : Window
    {
        /// <summary>
        /// This is the single list behind both the grid and the filtered view. Deletions happen
        /// here, so saveNew sees them.
        /// </summary>
        ObservableCollection<TextTemplate> _li = new ObservableCollection<TextTemplate>();
        public TextTemplateWindow()
        {
            InitializeComponent();
        }
        private ListCollectionView view;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Read();
        }
        private void Read()
        {
            try
            {
                // GetFiles throws if the folder is missing. The catch below reports it, but view
                // then stays null, so later filter handlers fail inside their empty catches.
                DirectoryInfo directoryInfo = new DirectoryInfo(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData,"txt"));
                FileInfo[] texts = directoryInfo.GetFiles();
                string shopName = TxtUtil.TxtRead(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "shop.txt"));
                foreach (var fileInfo in texts)
                {
                    string text = TxtUtil.TxtRead(fileInfo.FullName);
                    // Every other file is expected to hold Base64 ciphertext. Because the catch
                    // sits outside the loop, one file that fails to decrypt stops all remaining
                    // files from loading.
                    if (!"我的.txt".Equals(fileInfo.Name)){
                        text = elteNia.util.AESUtil.AesDecrypt(text, elteNia.util.AESUtil.AESPW);
                    }
                    // An empty file decrypts to null and is skipped.
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(shopName))
                    {
                        text = text.Replace("【唱语平价店】", shopName);
                    }
                    // Templates are separated by blank lines: "A\r\n\r\nB\r\n\r\n" yields "A" and
                    // "B". A file that uses bare "\n" line endings stays one template.
                    string[] contents = text.Split(new string []{ "\r\n\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var content in contents)
                    {
                        if (!string.IsNullOrWhiteSpace(content))
                        {
                            TextTemplate tt = new TextTemplate();
                            tt.Content = content.Trim();
                            // The type is the file name without ".txt". It must match the radio
                            // button labels for filtering, and saveNew uses it to rebuild the file
                            // path.
                            tt.type = fileInfo.Name.Replace(".txt", "");
                            _li.Add(tt);
                        }
                    }
                }


                dataGrid.ItemsSource = _li;
                DataContext = _li;
                // The grid binds to the same collection, so this default view's filter controls
                // what the grid shows.
                view = (ListCollectionView)CollectionViewSource.GetDefaultView(this._li);

                view.CurrentChanged += new EventHandler(view_CurrentChanged);
                view_CurrentChanged(this, null);
                // The initial filter shows only "商超", while the type field starts as "全部". A query
                // before any radio button is checked therefore widens the list to all types.
                TextTemplateByTypeKeywordsFilter filter = new TextTemplateByTypeKeywordsFilter("商超",null);
                view.Filter = new Predicate<object>(filter.FilterItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错了" + ex.Message);
            }
        }

        void view_CurrentChanged(object sender, EventArgs e)
        {
        }

        public string TemplateContent
        {
            get;
            internal set;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, the first row is used. If the view is empty, selected
                // stays null and the resulting exception is shown by the catch.
                TextTemplate selected = (TextTemplate)this.dataGrid.SelectedItem;
                if (selected == null)
                {
                    this.dataGrid.SelectedIndex = 0;
                    selected = (TextTemplate)this.dataGrid.SelectedItem;
                }
                // The lazy match strips every 【…】 label followed by a full-width colon. For
                // example, "【a】：x【b】：y" becomes "xy".
                Regex regex = new Regex(@"\【.*?\】：", RegexOptions.IgnoreCase);
                string result = regex.Replace(selected.Content, "");
                TemplateContent = result.Trim();
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错了" + ex.Message);
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                // If this fires before Read has set view, the null view throws and the empty catch
                // swallows it.
                type = rb.Content.ToString();
                string keyword = this.QueryTb.Text;
                TextTemplateByTypeKeywordsFilter filter = new TextTemplateByTypeKeywordsFilter(type, keyword);
                view.Filter = new Predicate<object>(filter.FilterItem);
            }
            catch (Exception)
            {

            }
        }

        private void QueryBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string keyword = this.QueryTb.Text;
                TextTemplateByTypeKeywordsFilter filter = new TextTemplateByTypeKeywordsFilter(type, keyword);
                view.Filter = new Predicate<object>(filter.FilterItem);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Holds the current radio-button type, which is shared by RadioButton_Checked and
        /// QueryBtn_Click. "全部" lets every type through.
        /// </summary>
        string type = "全部";
        private void QueryTb_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown fires before the TextBox updates, so the key just typed is not yet part of
            // the keyword.
            this.QueryBtn_Click(null, null);
        }

        private void deleteHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("确认要删除该模板吗？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
                TextTemplate selected = this.dataGrid.SelectedItem as TextTemplate;
                if (selected != null)
                {
                    this._li.Remove(selected);
                    this.dataGrid.Items.Refresh();
                }
                else
                {
                    MessageBox.Show("没有模板文件");
                    return;
                }
                // Only the deleted row's type file is rewritten, from the rows of that type that
                // remain.
                saveNew(selected.type);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void saveNew(string type) {
            try
            {
                string text = string.Empty;
                foreach (TextTemplate item in this._li)
                {
                    // Rows are written in list order, each followed by a blank line, so Read's
                    // split recovers them. If no rows of the type remain, text stays empty and
                    // AesEncrypt returns null.
                    if (type.Equals(item.type))
                    {
                        text += item.Content;
                        text += "\r\n\r\n";
                    }
                }
                if(!"我的".Equals(type)){
                    text = elteNia.util.AESUtil.AesEncrypt(text, elteNia.util.AESUtil.AESPW);
                }
                // Content is written in Encoding.Default, the system code page. Base64 ciphertext
                // is ASCII, so the code page only affects the "我的" file. Write errors are ignored
                // after the row has already left the list.
                File.WriteAllText(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, @"txt//" + type + ".txt"), text, Encoding.Default);
            }
            catch (Exception)
            {
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.OkBtn_Click(null, null);
        }
    }

    /// <summary>
    /// 根据类型和关键词过滤
    /// </summary>
    class TextTemplateByTypeKeywordsFilter
    {
        private string type = null;
        private string keyword = null;
        public TextTemplateByTypeKeywordsFilter(string type, string keyword)
        {
            this.type = type;
            this.keyword = keyword;
        }

        /// <summary>  
        /// 根据类型和关键字过滤  
        /// </summary>  
        /// <param name="obj"></param>  
        /// <returns></returns>  
        internal bool FilterItem(object obj)
        {
            // Items that are not a TextTemplate are hidden.
            TextTemplate m = obj as TextTemplate;
            if (m == null)
            {
                return false;
            }
            // "全部" matches every type; otherwise the row's type must equal the filter type
            // exactly.
            if (!"全部".Equals(type) && !m.type.Equals(type))
            {
                return false;
            }
            // A blank keyword matches all rows, and the keyword match is case-sensitive.
            if (!string.IsNullOrWhiteSpace(keyword) && !m.Content.Contains(keyword))
            {
                return false;
            }
            return true;
        }
    }
}
