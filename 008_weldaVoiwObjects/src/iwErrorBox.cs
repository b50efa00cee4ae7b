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
