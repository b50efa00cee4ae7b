/*
 * Shows a file picker for a URL and passes the picker's results back through the command's
 * context.
 */
using weldaVo.IWInterfaces;
using iwForms;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;

namespace weldaVo.iwCommands
{
    public class WShowFilePickerFromUrlCmd : WBaseCommand
    {
        /// <summary>
        /// Builds a fresh context with the URL, parent window and closing callback, runs the
        /// command, and returns the results Execute stored, or null if that object is not an
        /// IWFormReturnResults.
        /// </summary>
        public static IWFormReturnResults ShowForm(string sUrl, IntPtr hWnd, Action<IWFormReturnResults> onClosingAction)
        {
            var cmd = new WShowFilePickerFromUrlCmd();
            var param = new WContextItems();
            param.Add("weldaVo.FilePicker.InputUrl", sUrl);
            param.Add("weldaVo.ParentWindow", hWnd);
            param.Add("weldaVo.FilePicker.OnClosingAction", onClosingAction);
            cmd.ContextItems = param;
            cmd.Execute();
            return param.ObjectByName("weldaVo.FilePicker.FormReturnResults") as IWFormReturnResults;
        }

        public override long Execute()
        {
            var sUrl = (string)ContextItems.ObjectByName("weldaVo.FilePicker.InputUrl");
            // The direct casts throw if an item is missing or of another type; unboxing a missing
            // parent window fails with NullReferenceException.
            var hWnd = (IntPtr)ContextItems.ObjectByName("weldaVo.ParentWindow");
            var onClosingAction = (Action<IWFormReturnResults>)ContextItems.ObjectByName("weldaVo.FilePicker.OnClosingAction");

            var results = FilePicker.ShowForm(sUrl, hWnd);
            ContextItems.Add("weldaVo.FilePicker.FormReturnResults", results);

            // Returns 1 whether or not the picker produced results.
            return 1;
        }
    }
}
