/*
 * Runs a file update inside a WPF window. On load, the first startup argument names a folder of
 * new files, and that folder is copied into the current directory on a background delegate. The
 * program is then started and the window closes itself. The work leaves the UI thread through the
 * delegate's BeginInvoke, so every text change goes back through showMsg and the Dispatcher. The
 * optional second argument overrides which program is started.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using elteNia.util;

namespace Update
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainClass.Args.Length != 0)
                {
                    tb.Text = "更新版本" + MainClass.Args[0];
                    // This delegate runs asynchronously after Window_Loaded returns, so it must
                    // not set tb directly and reports progress only through showMsg.
                    Action act = new Action(delegate ()
                    {
                        if (!UpdateFiles(MainClass.Args[0]))
                        {
                            return;//更新失败：留着错误信息，不启动程序
                        }

                        showMsg("更新完成...");
                        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                        // Without a second argument, ZenvaLio.exe in the current directory is
                        // started.
                        startInfo.FileName = "ZenvaLio.exe";
                        if (MainClass.Args.Length > 1)
                        {
                            startInfo.FileName = MainClass.Args[1];
                        }
                        startInfo.UseShellExecute = false;
                        startInfo.RedirectStandardOutput = true;
                        startInfo.CreateNoWindow = false;
                        // The program is started only after a successful update; on a failure or a
                        // missing folder the window stays open with the error.
                        System.Diagnostics.Process.Start(startInfo);
                        // Closing is posted at SystemIdle, the same priority showMsg uses, so
                        // status messages posted earlier are processed before the window closes.
                        this.Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            this.Close();
                        }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
                    });
                    act.BeginInvoke(null, null);
                }
                else
                {
                    tb.Text = "没有版本需要更新";
                }
            }
            catch (Exception ex)
            {
                // Catches only exceptions from the synchronous setup above, because the background
                // delegate runs after this method has returned.
                tb.Text = ex.Message;
            }
        }

        /// <summary>
        /// 更新文件
        /// </summary>
        /// <param name="path">包含了新文件的文件夹的路径</param>
        /// <returns>是否更新成功</returns>
        private bool UpdateFiles(string path)
        {
            try
            {
                // The four pauses of 5, 5, 5 and 2 seconds add about 17 seconds before true is
                // returned, and each one keeps the preceding status message on screen.
                Thread.Sleep(5000);
                DirectoryInfo dir = new DirectoryInfo(path);
                if (!dir.Exists)
                {
                    showMsg("更新版本失败，" + path + "不存在");
                    return false;
                }
                // The copy target is the process's working directory, not necessarily the folder
                // holding this executable.
                string current = System.Environment.CurrentDirectory;
                showMsg("更新文件到" + current + "...");
                Thread.Sleep(5000);
                //将path下面的文件复制到程序当前所在的目录下
                CommonTools.CopyDirFiles(path, current, "*.*");
                showMsg("更新子文件夹...");
                Thread.Sleep(5000);
                //将path中的所有一级子目录以及一级子目录的内容拷贝到程序当前所在目录
                CommonTools.CopyChildDir(path, current);
                showMsg("更新完成...");
                Thread.Sleep(2000);
                return true;
            }
            catch (Exception e)
            {
                // An exception here, such as from a locked file, stops the copy partway: files
                // already copied stay replaced and the rest keep their old versions.
                showMsg(e.Message);
            }
            return false;
        }

        /// <summary>
        /// 显示提示信息
        /// </summary>
        /// <param name="msg"></param>
        private void showMsg(string msg)
        {
            // The text is posted rather than set because callers run off the UI thread, and
            // BeginInvoke returns without waiting for the update.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                tb.Text = msg;
            }), DispatcherPriority.SystemIdle, null);
        }
    }
}
