using System;
using System.Runtime.InteropServices;
using System.Text;

namespace iwForms
{
    /// <summary>
    /// The Windows functions, messages and structures the forms call (user32, dwmapi, wininet,
    /// shcore, ntdll). Where Windows is missing (Mono on Linux) a call throws, and the caller's own
    /// error handling deals with it.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_CLOSE = 0x0010;
        public const int WM_CONTEXTMENU = 0x007B;
        /// <summary>
        /// Index for GetWindowLong and SetWindowLong that selects the window style, the value in
        /// which the WS_HSCROLL and WS_VSCROLL bits below are tested or set.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_HSCROLL = 0x00100000;
        public const int WS_VSCROLL = 0x00200000;
        /// <summary>
        /// Read with DwmGetWindowAttribute into a RECT, so the size passed there must be 16 bytes,
        /// four ints.
        /// </summary>
        public const int DWMWA_CAPTION_BUTTON_BOUNDS = 5;
        /// <summary>
        /// Matches DpiAwarenessContexts[2], since a context's index is its number negated less one:
        /// -(-3) - 1 = 2.
        /// </summary>
        public const int DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = -3;

        /// <summary>
        /// The DPI awareness contexts, unaware (-1), system aware (-2), per monitor (-3), per
        /// monitor v2 (-4) and unaware GDI-scaled (-5), at the index of their number less one.
        /// </summary>
        public static readonly IntPtr[] DpiAwarenessContexts =
        {
            new IntPtr(-1), new IntPtr(-2), new IntPtr(-3), new IntPtr(-4), new IntPtr(-5)
        };

        /// <summary>
        /// A DPI awareness context handle.
        /// </summary>
        public struct DPI_AWARENESS_CONTEXT
        {
            private readonly IntPtr _value;

            private DPI_AWARENESS_CONTEXT(IntPtr value)
            {
                _value = value;
            }

            /// <summary>
            /// Both conversions are explicit, so a raw handle or number never becomes a context
            /// unnoticed; the int form serves the small negative constants, e.g.
            /// (DPI_AWARENESS_CONTEXT)(-4) for per monitor v2.
            /// </summary>
            public static explicit operator DPI_AWARENESS_CONTEXT(IntPtr value) => new DPI_AWARENESS_CONTEXT(value);

            public static explicit operator DPI_AWARENESS_CONTEXT(int value) => new DPI_AWARENESS_CONTEXT(new IntPtr(value));

            public static explicit operator IntPtr(DPI_AWARENESS_CONTEXT context) => context._value;

            public override string ToString() => _value.ToString();
        }

        public enum MONITOR_DPI_TYPE
        {
            MDT_EFFECTIVE_DPI = 0,
            MDT_ANGULAR_DPI = 1,
            MDT_RAW_DPI = 2,
        }

        public enum DWMNCRENDERINGPOLICY
        {
            DWMNCRP_USEWINDOWSTYLE,
            DWMNCRP_DISABLED,
            DWMNCRP_ENABLED,
        }

        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_NCRENDERING_ENABLED = 1,
            DWMWA_NCRENDERING_POLICY = 2,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MARGINS
        {
            public int leftWidth;
            public int rightWidth;
            public int topHeight;
            public int bottomHeight;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the marshalled size of this struct before RtlGetVersion is called;
            /// RtlGetVersion returns an NTSTATUS, 0 on success.
            /// </summary>
            public int OSVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            /// <summary>
            /// An inline buffer of 128 UTF-16 characters, 256 bytes, so the whole struct marshals
            /// to 284 bytes: 20 for the five ints, 256, then 4 + 2 + 1 + 1.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CSDVersion;
            public ushort ServicePackMajor;
            public ushort ServicePackMinor;
            public short SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// A zero hwndChildAfter starts at the first child; a null class or title matches any.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SendMessage waits until the window has handled the message; PostMessage only queues it
        /// and returns.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// lpKeyState must be a 256-byte key state array; the result is the number of characters
        /// written, 0 for none, negative for a dead key.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, StringBuilder pwszBuff, int cchBuff, uint wFlags);

        /// <summary>
        /// Returns an HRESULT; the flag is valid only when that is 0.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(out bool enabled);

        /// <summary>
        /// attrSize is the byte size of attrValue, 4 for an int.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);

        /// <summary>
        /// Negative margins on all sides extend the frame over the whole client area.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);

        [DllImport("ntdll.dll")]
        public static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int InternetSetCookieEx(string lpszUrl, string lpszCookieName, string lpszCookieData, int dwFlags, int dwReserved);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        [DllImport("user32.dll")]
        public static extern IntPtr GetThreadDpiAwarenessContext();

        /// <summary>
        /// Returns the thread's previous context, which the caller restores when done; a zero
        /// return means the context was not changed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

        [DllImport("user32.dll")]
        public static extern uint GetDpiForSystem();

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        /// <summary>
        /// Returns an HRESULT, 0 on success; dpiX and dpiY are set only then.
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr hmonitor, MONITOR_DPI_TYPE dpiType, out int dpiX, out int dpiY);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }
    }

    /// <summary>
    /// The DPI functions of Windows behind settable seams, so the DPI checks can run without them.
    /// </summary>
    internal static class StaticMethods
    {
        /// <summary>
        /// The seams are static and settable, so a replacement stays in force for the whole process
        /// until it is set back.
        /// </summary>
        public static Func<IntPtr> GetThreadDpiAwarenessContext { get; set; } = NativeMethods.GetThreadDpiAwarenessContext;

        public static Func<IntPtr, IntPtr> SetThreadDpiAwarenessContext { get; set; } = NativeMethods.SetThreadDpiAwarenessContext;

        /// <summary>
        /// DPI values fit an int, so the cast from uint keeps the number.
        /// </summary>
        public static Func<int> GetDpiForSystem { get; set; } = () => (int)NativeMethods.GetDpiForSystem();

        /// <summary>
        /// Copies the System.Drawing.Point into the native POINT that MonitorFromPoint takes by
        /// value.
        /// </summary>
        public static Func<System.Drawing.Point, uint, IntPtr> MonitorFromPoint { get; set; } =
            (pt, flags) => NativeMethods.MonitorFromPoint(new NativeMethods.POINT { X = pt.X, Y = pt.Y }, flags);

        /// <summary>
        /// The effective DPI of a monitor; 0 on success, else the HRESULT of the failure.
        /// </summary>
        public static int GetDpiForMonitor(IntPtr monitor, NativeMethods.MONITOR_DPI_TYPE dpiType, out int dpiX, out int dpiY)
        {
            return NativeMethods.GetDpiForMonitor(monitor, dpiType, out dpiX, out dpiY);
        }
    }
}
