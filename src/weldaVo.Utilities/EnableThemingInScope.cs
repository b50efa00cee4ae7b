using System;
using System.Windows.Forms;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Gives the dialogs shown inside the scope the system's visual styles.
    /// </summary>
    public sealed class EnableThemingInScope : IDisposable
    {
        public EnableThemingInScope(bool enable)
        {
            if (enable)
                Application.EnableVisualStyles();
        }

        public void Dispose()
        {
        }
    }
}
