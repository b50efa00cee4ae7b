using System;
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Shows an error to the user and logs it.
    /// </summary>
    public static class iwErrorBox
    {
        public static void Show(Exception ex, string source)
        {
            Log.PublishException(ExceptionType.Error, ex, source);
            MessageBox.Show(ex.Message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Logs the error and shows the message with the error's.
        /// </summary>
        public static void Show(string message, Exception ex, string source)
        {
            Log.PublishException(ExceptionType.Error, ex ?? new Exception(message), source);
            MessageBox.Show(ex == null ? message : message + "\n\n" + ex.Message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Logs the message and shows it.
        /// </summary>
        public static void Show(string message, string source)
        {
            Show(message, source, true);
        }

        /// <summary>
        /// Logs the message and, with showDialog, shows it.
        /// </summary>
        public static void Show(string message, string source, bool showDialog)
        {
            Log.Error($"{source}: {message}");
            if (showDialog)
                MessageBox.Show(message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Logs the error and, with showDialog, shows it over the owner window (null for none).
        /// </summary>
        public static void Show(Exception ex, string source, IWin32Window owner, bool showDialog)
        {
            Log.PublishException(ExceptionType.Error, ex, source);
            if (showDialog)
                MessageBox.Show(owner, ex.Message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
