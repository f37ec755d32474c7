// 替代 IWshRuntimeLibrary（Windows Script Host Object Model 的 COM 互操作程序集）：只含 SetPage 调用的成员。
// Save 交给系统的 WScript.Shell 写出真正的 .lnk。
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            // Fields start empty even if a .lnk already exists at that path, whereas WScript.Shell
            // loads that file's settings first.
            return new WshShortcut { FullName = pathLink };
        }

        private class WshShortcut : IWshShortcut
        {
            public string FullName { get; set; }
            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }
            public int WindowStyle { get; set; }
            public string Description { get; set; }

            public void Save()
            {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic link = shell.CreateShortcut(FullName);
                link.TargetPath = TargetPath;
                link.WorkingDirectory = WorkingDirectory;
                link.WindowStyle = WindowStyle;
                link.Description = Description;
                link.Save();
            }
        }
    }
}
