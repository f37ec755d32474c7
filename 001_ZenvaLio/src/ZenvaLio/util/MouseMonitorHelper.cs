/*
 * Detects whether the mouse has moved by polling the Win32 cursor position. GetMousePoint reads
 * the position through GetCursorPos into an MPoint. HaveUsedTo compares it with the position saved
 * on its previous call, which is kept in the static mousePosition.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ZenvaLio.util
{
    class MouseMonitorHelper
    {
        private static Point mousePosition;
        public  static int CheckCount = 0;

        /// <summary>
        /// A sequential layout of two 32-bit integers matches the native POINT that GetCursorPos
        /// fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MPoint
        {
            public MPoint(Int32 x, Int32 y)
            {
                X = x;
                Y = y;
            }

            public Int32 X;
            public Int32 Y;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetCursorPos(out MPoint mpt);

        /// <summary>
        /// 是否使用过鼠标，使用过则返回真，未使用过返回假。true代表动过鼠标或程序已启动，false代表鼠标未动过或者未打开程序
        /// </summary>
        /// <returns></returns>
        public static bool HaveUsedTo()
        {
            Point point=  GetMousePoint();
            // The stored point starts at (0,0), so the first call returns true unless the cursor
            // is at the origin; with (100,200) saved, a current (100,200) gives false, while
            // (101,200) gives true and is saved.
            if(point == mousePosition)
            {
                return false;
            }
            mousePosition = point;
            return true;
        }

        // 获取鼠标的位置
        public static Point GetMousePoint()
        {
            MPoint lpMPoint = new MPoint();

            GetCursorPos(out lpMPoint);

            Point v = new Point(lpMPoint.X, lpMPoint.Y);
 
            return v;

        }
    }
}
