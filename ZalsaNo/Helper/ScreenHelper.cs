/*
 * Finds the working area (the desktop space not taken by the taskbar) of the monitor nearest to a
 * WPF window, expressed in WPF device-independent units. It gets the window's HWND, reads the
 * window's DPI, picks the nearest monitor, fills a MONITORINFO and scales its physical rcWork by
 * 96 / DPI. The nested structs copy Win32 layouts, so their field order must not change.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace ZalsaNo.Helper
{
    public static class ScreenHelper
    {
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        public const uint MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);
        const double DEFAULT_DPI = 96.0;

        /// <summary>
        /// 获取当前窗口所在屏幕的工作区域（逻辑像素）
        /// </summary>
        public static Rect GetCurrentScreenWorkingArea(Window window)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            // The window must already have its native handle. Otherwise HwndSource.FromHwnd
            // returns null and reading Handle throws.
            var hwnd = System.Windows.Interop.HwndSource
                             .FromHwnd(new System.Windows.Interop.WindowInteropHelper(window).Handle)
                             .Handle;
            // At 144 DPI the scale is 1.5, and at 96 DPI it is 1.0, so values pass through
            // unchanged.
            double scale = GetDpiForWindow(hwnd) / DEFAULT_DPI;

            // MONITOR_DEFAULTTONEAREST always yields a monitor, even for a window lying off every
            // screen.
            IntPtr monitor = ScreenHelper.MonitorFromWindow(hwnd, ScreenHelper.MONITOR_DEFAULTTONEAREST);

            // 初始化结构体
            ScreenHelper.MONITORINFO info = new()
            {
                cbSize = (uint)Marshal.SizeOf(new ScreenHelper.MONITORINFO())
            };
            // cbSize must be set before this call, because the API uses it to tell which structure
            // size it was given.
            ScreenHelper.GetMonitorInfo(monitor, ref info);

            // info.rcWork 是物理像素
            var rcWork = info.rcWork;

            // 转换为逻辑像素
            double left = rcWork.Left / scale;
            // At scale 1.5, a work area from (0,0) to (2880,1752) becomes a width of 1920 and a
            // height of 1168 logical units.
            double top = rcWork.Top / scale;
            double width = rcWork.Width / scale;
            double height = rcWork.Height / scale;

            return new Rect(left, top, width, height);
        }

        // 结构体定义
        public struct RECT
        {
            /// <summary>
            /// The field order matches the Win32 RECT. Right and Bottom lie just past the area, so
            /// Width and Height are plain differences.
            /// </summary>
            public int Left, Top, Right, Bottom;

            public int Width => Right - Left;
            public int Height => Bottom - Top;
        }

        public struct MONITORINFO
        {
            public uint cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        /// <summary>
        /// The field order mirrors Win32 MINMAXINFO, five POINTs in sequence, so a pointer to that
        /// native structure can be read as this type.
        /// </summary>
        public struct MINMAXINFO_API
        {
            public POINT_API ptReserved;
            public POINT_API ptMaxSize;
            public POINT_API ptMaxPosition;
            public POINT_API ptMinTrackSize;
            public POINT_API ptMaxTrackSize;
        }

        public struct POINT_API
        {
            public int x;
            public int y;
        }
    }
}
