/*
 * Registration dialog. It restores the saved code and shop name, and on OK it saves the code and
 * writes the shop name to shop.txt in the shared data folder. It then calls
 * OperateHttpWeb.Register and maps the reply onto persisted settings. Registration state, version
 * and sub-version live in Properties.Settings, which is saved after each change. A multi-shop
 * reply also broadcasts a "duodian" message through Messenger. Window_Loaded hides the purchase
 * text in one app mode and refills the shop name from the same shop.txt that Register writes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elteNia.util;
using sing_broadcast;

namespace elteNia.windows
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow()
        {
            InitializeComponent();
            // The status text relies only on the stored flag; nothing is rechecked with the server
            // on opening.
            this.textBox.Password = Properties.Settings.Default.RegisterCode;
            if (Properties.Settings.Default.isRegistered)
            {
                this.msgTBox.Text = "已注册";
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }

        private void Register()
        {
            try
            {
                // The code is saved before the empty check, so clearing the box and pressing OK
                // also clears the stored code.
                string code = this.textBox.Password.Trim();
                Properties.Settings.Default.RegisterCode = code;
                Properties.Settings.Default.Save();
                if (string.IsNullOrEmpty(code))
                {
                    msgTBox.Text = "请填写注册码";
                    return;
                }
                string shopName = this.shopName.Text;
                if (string.IsNullOrWhiteSpace(shopName))
                {
                    shopName = "";
                }
                // The shop name is written before the request, so it persists even when
                // registration fails. TextTemplateWindow reads this file to fill the shop name
                // into templates.
                TxtUtil.Write(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "shop.txt"), shopName);
                string result = OperateHttpWeb.Register(shopName);
                // An empty reply counts as a failure and clears isRegistered.
                if (string.IsNullOrEmpty(result))
                {
                    this.msgTBox.Text = "注册失败，未返回数据";
                    Properties.Settings.Default.isRegistered = false;
                    Properties.Settings.Default.Save();
                    return;
                }
                else
                {
                    // Any reply containing "fail" is a failure. The four known server messages are
                    // swapped for local text, and any other reply is shown trimmed.
                    if (result.IndexOf("fail") > -1)
                    {
                        this.msgTBox.Text = "注册失败：" + result.Trim().Replace("fail register_code not exist", "注册码不存在").Replace("fail register_code version wrong", "版本不对").Replace("fail MachineCode error", "机器码不符").Replace("fail register reached maximum", "注册码已使用");
                        Properties.Settings.Default.isRegistered = false;
                        Properties.Settings.Default.Save();
                        return;
                    }
                    // The version defaults to standard and is upgraded only when the reply carries
                    // the advanced marker. For example, a reply with both the advanced and
                    // multi-shop markers gives the advanced Version and the multi-shop subVersion.
                    string version = "标准版";
                    if (result.IndexOf("高级版") > -1)
                    {
                        version = "高级版";
                    }
                    if (result.IndexOf("多店版") > -1)
                    {
                        // Listeners registered on the "duodian" token receive the value 1.
                        Properties.Settings.Default.subVersion = "多店版";
                        // 子版本变有
                        Messenger.Default.Send(1, "duodian");
                    }
                    else
                    {
                        Properties.Settings.Default.subVersion = "";
                    }
                    this.msgTBox.Text = "注册成功(" + version + ")";
                    Properties.Settings.Default.Version = version;
                    Properties.Settings.Default.isRegistered = true;
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the file write, the request or the settings, only shows its
                // message and leaves the settings as last saved.
                this.msgTBox.Text = ex.Message;
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            ZenvaLio.windows.BuyWindow buy = new ZenvaLio.windows.BuyWindow();
            buy.ShowDialog();
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marking the event handled stops it from bubbling further. Failures in
                // Process.Start are swallowed silently.
                e.Handled = true;
                string website = App.getMyWebsite();
                if (!string.IsNullOrWhiteSpace(website))
                {
                    System.Diagnostics.Process.Start(website);
                }
            }
            catch
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.isDrameTixg())
                {
                    this.buyTb3.Visibility = System.Windows.Visibility.Hidden;
                    this.buyTb2.Visibility = System.Windows.Visibility.Hidden;
                    this.buyTb1.Visibility = System.Windows.Visibility.Hidden;
                }

                // This reads back the file that Register writes, so the last entered shop name
                // reappears even if registration failed.
                string shopName = TxtUtil.TxtRead(System.IO.Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, "shop.txt"));
                if (!string.IsNullOrWhiteSpace(shopName))
                {
                    this.shopName.Text = shopName;
                }
            }
            catch
            {
            }
        }
    }
}
