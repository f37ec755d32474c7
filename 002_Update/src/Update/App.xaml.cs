/*
 * Entry point that saves the startup arguments in a static field and then creates and runs the WPF
 * application.
 */
using System;
using System.Windows;

namespace Update {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
    }
    public class MainClass
    {
        /// <summary>
        /// 记录所有的启动指令和参数
        /// </summary>
        public static String[] Args = new String[0];

        [STAThread]
        public static void Main(string[] args)
        {
            /// 主程序执行更新的第一选择，所有的启动指令和参数直接从这里获取
            Args = args;
            var application = new App();
            application.InitializeComponent();
            application.Run();
        }
    }
}
