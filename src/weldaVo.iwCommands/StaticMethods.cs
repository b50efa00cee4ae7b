/*
 * Holds ShellExecute as a settable delegate so the shell call can be swapped; the default forwards
 * each argument to the shell32 import, casting the int show command to ShowCommands.
 */
using System;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Microsoft.Win32;

namespace weldaVo.iwCommands
{
    public static class StaticMethods
    {
        public static Func<IntPtr, string, string, string, string, int, IntPtr> ShellExecute { get; set; } =
            (hwnd, lpOperation, lpFile, lpParameters, lpDirectory, nShowCmd) => NativeMethods.ShellExecute(hwnd, lpOperation, lpFile, lpParameters, lpDirectory, (NativeMethods.ShowCommands)nShowCmd);
    }
}
