/*
 * Declares the Win32 pieces for USB plug and unplug notices. These are the device-interface class
 * to watch, two layouts of the broadcast header, and the P/Invoke that registers a window to
 * receive the notices.
 */
using System;
using System.Runtime.InteropServices;

namespace elteNia
{
    /// <summary>
    /// USB设备插拔通知用到的Win32声明
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// 监听的设备接口类：加密锁是USBHID设备，拔出时按HID的GUID判断，所以这里注册HID类
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

        /// <summary>
        /// Sequential layout mirrors the native header. The single short only marks where the
        /// variable-length name begins.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        /// <summary>
        /// Unicode variant that marshals up to 255 name characters inline, so a received notice's
        /// device name can be read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEV_BROADCAST_DEVICEINTERFACE1
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public char[] dbcc_name;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why registration returned a null
        /// handle.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();
    }
}
