using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using static iwForms.NativeMethods;

namespace iwForms
{
    /// <summary>
    /// Uses DWM (Desktop Window Manager) integration to apply a native drop-shadow to the top-level window
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "Analyzer getting confused about the outer NativeMethods class")]
    public static class DropShadow
    {
        /// <summary>
        /// Determines if automatic form dropshadows are possible on the current OS configuration
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool IsCompositionEnabled()
        {
            // DWM composition exists only from major version 6 on, so older systems report false
            // without calling into DWM.
            if (Environment.OSVersion.Version.Major < 6)
                return false;
            DwmIsCompositionEnabled(out bool isEnabled);

            return isEnabled;
        }

        /// <summary>
        /// Enables drop shadows for the provided form
        /// </summary>
        /// <param name="form">The area to implement drop shadows on</param>
        public static void ApplyShadows(Form form)
        {
            int useHiResShadow = ((int)DWMNCRENDERINGPOLICY.DWMNCRP_ENABLED);
            // The last argument is the byte size of the int attribute value, which is 4.
            DwmSetWindowAttribute(form.Handle, (int)DWMWINDOWATTRIBUTE.DWMWA_NCRENDERING_POLICY, ref useHiResShadow, 4);
            // used to give the window a shadow: 
            MARGINS margins = new MARGINS()
            {
                bottomHeight = ((1)),
                leftWidth = ((0)),
                rightWidth = ((0)),
                topHeight = ((0)),

            };
            // Extending the frame by a one-pixel bottom margin is what makes DWM draw a shadow
            // around a borderless window.
            DwmExtendFrameIntoClientArea(form.Handle, ref margins);
        }
    }
}
