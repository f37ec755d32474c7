using Microsoft.Win32;
using System;
using System.IO;

namespace s2t_expert.utils
{
    /// <summary>
    /// 开机启动工具类：启动文件夹里的快捷方式和注册表 Run 项
    /// </summary>
    public class SelfRunningUtil
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// 复制文件到启动文件夹
        /// </summary>
        /// <param name="path"></param>
        public static void CopyToDir(string path)
        {
            File.Copy(path, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Path.GetFileName(path)), true);
        }

        /// <summary>
        /// 从启动文件夹删除文件
        /// </summary>
        /// <param name="path"></param>
        public static void RemoveFromDir(string path)
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Path.GetFileName(path)));
        }

        /// <summary>
        /// 注册表 Run 项是否存在
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static bool IsExistKey(string keyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                return key != null && key.GetValue(keyName) != null;
            }
        }

        /// <summary>
        /// 写入或删除注册表 Run 项
        /// </summary>
        /// <param name="isStart"></param>
        /// <param name="keyName"></param>
        /// <param name="path"></param>
        public static void SelfRunning(bool isStart, string keyName, string path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (isStart)
                    key.SetValue(keyName, "\"" + path + "\"");
                else
                    key.DeleteValue(keyName, false);
            }
        }
    }
}
