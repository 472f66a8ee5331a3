/*
 * Holds Win32 constants, P/Invoke declarations for user32, shcore, shell32 and dwmapi, and struct
 * layouts matching the native ones for the host's window code. The structs are sequential so they
 * can be marshalled in place through lParam or by ref, and callers set the cbSize fields. Helpers
 * built on these calls find an auto-hide task bar on a monitor edge, the DPI at a point, and the
 * signed words of an lParam.
 */
using System;
using System.Runtime.InteropServices;

namespace PeriBoyHost
{
    static class Native
    {
        // Win32 messages and constants (the subset this host uses).
        public const int WM_SIZE = 0x0005;
        public const int WM_GETMINMAXINFO = 0x0024;
        public const int WM_MOUSEACTIVATE = 0x0021;
        public const int WM_COPYDATA = 0x004A;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_NCCALCSIZE = 0x0083;
        public const int WM_NCHITTEST = 0x0084;
        public const int WM_NCMOUSEMOVE = 0x00A0;
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int WM_NCLBUTTONUP = 0x00A2;
        public const int WM_NCLBUTTONDBLCLK = 0x00A3;
        /// <summary>
        /// Arrives only after TrackMouseEvent has asked for it with TME_NONCLIENT.
        /// </summary>
        public const int WM_NCMOUSELEAVE = 0x02A2;

        /// <summary>
        /// Returned from WM_NCHITTEST to tell the system which part of the window a point is on.
        /// </summary>
        public const int HTCLIENT = 1;
        public const int HTMAXBUTTON = 9;
        public const int HTTOP = 12;
        public const int HTTOPLEFT = 13;
        public const int HTTOPRIGHT = 14;

        public const int SM_CXFRAME = 32;
        public const int SM_CYFRAME = 33;
        public const int SM_CXPADDEDBORDER = 92;

        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_NOZORDER = 0x0004;
        /// <summary>
        /// Makes SetWindowPos send WM_NCCALCSIZE, so the frame is recomputed even when neither
        /// position nor size changes.
        /// </summary>
        public const uint SWP_FRAMECHANGED = 0x0020;
        public const int SW_RESTORE = 9;

        public const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        public const int DWMWCP_ROUND = 2;

        /// <summary>
        /// Screen edges, passed as APPBARDATA.uEdge.
        /// </summary>
        public const uint ABE_LEFT = 0, ABE_TOP = 1;
        public const uint ABE_RIGHT = 2, ABE_BOTTOM = 3;

        // user32: how wide the frame and padded border are on this monitor, i.e. how far
        // a maximized window's client edge reaches past the work area.
        [DllImport("user32.dll")] public static extern int GetSystemMetricsForDpi(int index, uint dpi);
        [DllImport("user32.dll")] public static extern uint GetDpiForWindow(IntPtr hwnd);
        [DllImport("user32.dll")] public static extern bool IsZoomed(IntPtr hwnd);
        [DllImport("user32.dll")] public static extern bool IsIconic(IntPtr hwnd);
        [DllImport("user32.dll")] public static extern bool IsWindow(IntPtr hwnd);
        [DllImport("user32.dll")] public static extern bool ShowWindow(IntPtr hwnd, int cmd);
        [DllImport("user32.dll")] public static extern bool SetForegroundWindow(IntPtr hwnd);
        [DllImport("user32.dll")] public static extern bool AllowSetForegroundWindow(int pid);
        [DllImport("user32.dll")] public static extern uint GetWindowThreadProcessId(IntPtr hwnd, out int pid);
        [DllImport("user32.dll")] public static extern bool SetWindowPos(IntPtr hwnd, IntPtr after,
            int x, int y, int cx, int cy, uint flags);
        [DllImport("user32.dll")] public static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT tme);
        [DllImport("user32.dll")] public static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint key, byte alpha, uint flags);

        /// <summary>
        /// Blocks until the receiving window procedure returns, then hands back its result, which
        /// is 1 from the host when it takes a URL.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")] public static extern IntPtr MonitorFromPoint(POINT pt, uint flags);
        /// <summary>
        /// Type 0 asks for the effective DPI.
        /// </summary>
        [DllImport("shcore.dll")] public static extern int GetDpiForMonitor(IntPtr monitor, int type, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll")] public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);
        [DllImport("user32.dll")] public static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);
        [DllImport("shell32.dll")] public static extern IntPtr SHAppBarMessage(uint msg, ref APPBARDATA data);
        [DllImport("dwmapi.dll")] public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

        // Is an auto-hide task bar parked on this monitor's edge?
        public static bool AutoHideBarOn(RECT monitor, uint edge)
        {
            var abd = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)), uEdge = edge, rc = monitor };
            return SHAppBarMessage(0xB /* ABM_GETAUTOHIDEBAREX */, ref abd) != IntPtr.Zero;
        }

        /// <summary>
        /// Casting to short sign-extends: for an lParam of 0xFFF60064, LoWordSigned gives 100 and
        /// HiWordSigned gives -10.
        /// </summary>
        public static int LoWordSigned(IntPtr l) { return unchecked((short)(long)l); }
        public static int HiWordSigned(IntPtr l) { return unchecked((short)((long)l >> 16)); }

        /// <summary>
        /// Returns the effective DPI of the monitor nearest the point. An error code, a zero result
        /// or an exception from the call gives 96.
        /// </summary>
        public static uint DpiAt(int x, int y)
        {
            uint dx, dy;
            try
            {
                if (GetDpiForMonitor(MonitorFromPoint(new POINT { X = x, Y = y }, 2 /* NEAREST */), 0, out dx, out dy) == 0
                    && dx > 0) return dx;
            }
            catch { }
            return 96;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        /// <summary>
        /// dwData is pointer-sized and cbData counts bytes. lpData points at the sender's memory,
        /// which is valid only during the message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Pixel sizes and positions in the order the native structure uses; HostForm changes only
        /// minTrackSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT reserved;
            public POINT maxSize;
            public POINT maxPosition;
            public POINT minTrackSize;
            public POINT maxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NCCALCSIZE_PARAMS
        {
            public RECT r0;    // new client rect (in/out)
            public RECT r1;    // the proposed new window rect
            public RECT r2;    // the old client rect
            public IntPtr pos; // WINDOWPOS *
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT { public int X, Y; }

        /// <summary>
        /// Left, top, right, bottom; right and bottom lie just outside the rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int L, T, R, B; }

        [StructLayout(LayoutKind.Sequential)]
        public struct TRACKMOUSEEVENT
        {
            public int cbSize;
            public uint dwFlags;
            public IntPtr hwnd;
            public uint dwHoverTime;
        }
    }
}
