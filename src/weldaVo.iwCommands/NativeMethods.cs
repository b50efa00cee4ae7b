/*
 * Declares the Win32 and native-library entry points this assembly calls through P/Invoke, along
 * with the constants, enums and sequential-layout classes their signatures need. Nothing here
 * holds state. Each declaration must match its native signature exactly in field order, width and
 * string encoding. The MAPI classes are filled by callers and linked through IntPtr fields, while
 * the shell, user32 and wininet imports are called directly or through wrappers such as
 * StaticMethods.ShellExecute.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace weldaVo.iwCommands
{

    /// <summary>
    /// Exposes Win32 functions here.
    /// </summary>
    internal sealed class NativeMethods
    {

        #region constants

        /// <summary>
        /// Win32 virtual-key code and key-event flags; KEYEVENTF_KEYUP marks a release and can be
        /// OR-ed with KEYEVENTF_EXTENDEDKEY, giving 0x0003.
        /// </summary>
        public const int VK_MENU = 0x12;
        public const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
        public const uint KEYEVENTF_KEYUP = 0x0002;
        #endregion

        #region structs for MAPI call

        /// <summary>
        /// Declared as a class with sequential layout, so passing an instance to MAPISendMail hands
        /// the native side a pointer to one block whose fields follow declaration order;
        /// reordering, adding or removing a field shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class MapiMessage
        {
            public int reserved;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string subject;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string noteText;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string messageType;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string dateReceived;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string conversationID;
            public int flags;
            /// <summary>
            /// originator, recips and files are raw pointers: the caller must place MapiRecipDesc
            /// and MapiFileDesc data in unmanaged memory, and recipCount and fileCount must give
            /// the number of elements behind recips and files.
            /// </summary>
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public String path;
            public String name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public String name;
            public String address;
            public int eIDSize;
            public IntPtr entryID;
        }

        #endregion

        #region Win32 Methods

        /// <summary>
        /// Create a message on, or send a message from, a messaging system
        /// </summary>
        /// <param name="sess">session, obtained from the logon process</param>
        /// <param name="hwnd">parent window window (owner window for any dialog boxes)</param>
        /// <param name="message">message to compose or send</param>
        /// <param name="flg">flags</param>
        /// <param name="rsv">reserved, must be 0</param>
        /// <returns></returns>
        [DllImport(@"MAPI32.DLL", EntryPoint = "MAPISendMail", CharSet = CharSet.Unicode)]
        public static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);

        /// <summary>
        /// pcchOut is read as the capacity of pszOut in characters and written back with the length
        /// used, so the StringBuilder needs at least that capacity; the result is an HRESULT
        /// returned as uint, 0 on success.
        /// </summary>
        [DllImport(@"Shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, ref uint pcchOut);

        /// <summary>
        /// Init_ByExeName and Open_ByExeName share 0x2 and set the same bit; the other members are
        /// distinct single bits that can be combined, e.g. NoTruncate | Verify = 0x60.
        /// </summary>
        [Flags]
        public enum AssocF
        {
            Init_NoRemapCLSID = 0x00000001,
            Init_ByExeName = 0x00000002,
            Open_ByExeName = 0x00000002,
            Init_DefaultToStar = 0x00000004,
            Init_DefaultToFolder = 0x00000008,
            NoUserSettings = 0x00000010,
            NoTruncate = 0x00000020,
            Verify = 0x00000040,
            RemapRunDll = 0x00000080,
            NoFixUps = 0x00000100,
            IgnoreBaseClass = 0x00000200
        }

        [Flags]
        public enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DDECommand,
            DDEIfExec,
            DDEApplication,
            DDETopic
        }

        /// <summary>
        /// Several names alias one value (SW_NORMAL and SW_SHOWNORMAL are 1, SW_MAXIMIZE and
        /// SW_SHOWMAXIMIZED are 3), and SW_MAX equals the highest command, 11.
        /// </summary>
        public enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }

        /// <summary>
        /// Returns an instance-handle value rather than a usable handle; under the Win32 contract a
        /// value above 32 means success and smaller values are error codes.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ShellExecute(
            IntPtr hwnd,
            string lpOperation,
            string lpFile,
            string lpParameters,
            string lpDirectory,
            ShowCommands nShowCmd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool OpenIcon(IntPtr hWnd);

        [DllImport("wininet.dll")]
        internal static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        #endregion

        #region IMANMsgFix
        [DllImport("IMANMsgFix")]
        public static extern bool LoadFile([MarshalAs(UnmanagedType.LPWStr)]String name, Boolean flag);

        /// <summary>
        /// The BStr return is converted to a managed string and the native BSTR is freed by the
        /// marshaler, so the native side must allocate it as a BSTR.
        /// </summary>
        [DllImport("IMANMsgFix")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String GetContentType();

        [DllImport("IMANMsgFix")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern String GetMessageClass();

        [DllImport("IMANMsgFix")]
        public static extern bool SetMessageClass([MarshalAs(UnmanagedType.LPWStr)]String msgclass);

        [DllImport("IMANMsgFix")]
        public static extern void SaveChanges();

        [DllImport("IMANMsgFix")]
        public static extern void Detach();

        [DllImport("IMANMsgFix")]
        public static extern void IMANMAPIInitialize();

        [DllImport("IMANMsgFix")]
        public static extern void IMANMAPIUninitialize();
        #endregion

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
    }
}
