// 替代 ClipboardHelper（网上流传的 ClipboardMonitor 剪贴板监听代码，本地源不提供）：只含 CaptureImageWindow 调用的成员。
// 在一个 STA 线程上开隐藏窗口，用 AddClipboardFormatListener 接收 WM_CLIPBOARDUPDATE，剪贴板里有图片时取出并触发事件。
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ClipboardHelper
{
    public enum ClipboardFormat
    {
        Bitmap
    }

    public delegate void OnClipboardChangeEventHandler(ClipboardFormat format, object data);

    public static class ClipboardMonitor
    {
        public static event OnClipboardChangeEventHandler OnClipboardChange;

        private static ClipboardWatcher watcher;

        public static void Start()
        {
            if (watcher != null)
            {
                return;
            }
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                watcher = new ClipboardWatcher();
                IntPtr handle = watcher.Handle;
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        public static void Stop()
        {
            ClipboardWatcher w = watcher;
            watcher = null;
            if (w != null)
            {
                w.BeginInvoke(new Action(() =>
                {
                    w.Dispose();
                    Application.ExitThread();
                }));
            }
        }

        private class ClipboardWatcher : Form
        {
            private const int WM_CLIPBOARDUPDATE = 0x031D;

            [DllImport("user32.dll", SetLastError = true)]
            private static extern bool AddClipboardFormatListener(IntPtr hwnd);

            [DllImport("user32.dll", SetLastError = true)]
            private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                AddClipboardFormatListener(Handle);
            }

            protected override void OnHandleDestroyed(EventArgs e)
            {
                RemoveClipboardFormatListener(Handle);
                base.OnHandleDestroyed(e);
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_CLIPBOARDUPDATE)
                {
                    try
                    {
                        IDataObject data = Clipboard.GetDataObject();
                        // Only a bitmap raises the event. The widely shared ClipboardMonitor code
                        // also reports text and other formats through its larger ClipboardFormat
                        // enum.
                        if (data != null && data.GetDataPresent(DataFormats.Bitmap))
                        {
                            OnClipboardChange?.Invoke(ClipboardFormat.Bitmap, data.GetData(DataFormats.Bitmap));
                        }
                    }
                    catch (ExternalException)
                    {
                        // 剪贴板被其他程序占用时跳过本次变化
                    }
                }
                base.WndProc(ref m);
            }
        }
    }
}
