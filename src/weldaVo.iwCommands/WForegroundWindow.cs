using System;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// An implement of <see cref="IWin32Window">IWin32Window</see> that represent current windows.
    /// </summary>
    public class WForegroundWindow : IWin32Window
    {
        /// <summary>
        /// Gets a <see cref="WForegroundWindow">WForegroundWindow</see> to current host.
        /// </summary>
        public static WForegroundWindow CurrentWindow
        {
            // Created lazily on first use without locking, so two threads may each build one; the
            // instance holds no state, so either serves.
            get
            {
                if (obj == null)
                {
                    obj = new WForegroundWindow();
                }

                return obj;
            }
        }

        /// <summary>
        ///  Gets the handle of the current window.
        /// </summary>
        public IntPtr Handle
        {
            // Reads the foreground window on every access rather than storing it, so the handle
            // can differ between two reads.
            get
            {
                try
                {
                    return NativeMethods.GetForegroundWindow();
                }
                catch { }
                // Any failure of the native call is swallowed and reported as a zero handle.
                return IntPtr.Zero;
            }
        }

        private static WForegroundWindow obj = null;
    }
}
