/*
 * A command exposed to COM that, when executed, runs the base command step and then stores the
 * current options locale in its context items under a fixed key.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Com.weldaVo;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through the interfaces it
    /// implements, and the fixed Guid keeps its class ID the same across builds.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7651071D-D77F-4552-A8BD-E12FCD5A225F")]
    [ProgId("weldaVo.iwCommands.WGetCustomUILanguage")]
    [DefaultMember("Name")]
    public class WGetCustomUiLanguage : WBaseCommand
    {
        #region " Public Interface Support Functionality "

        public WGetCustomUiLanguage()
        {
            // The DefaultMember attribute makes this Name the default member.
            Name = "weldaVo.iwCommands.WGetCustomUiLanguage";
            CommandType = IWCommandType.iwCommand;
        }

        /// <summary>
        /// Returns 0 with the locale in "iwFilePickerLocale", or 1 if anything throws.
        /// </summary>
        public override long Execute()
        {
            long rtn = 0;
            try
            {
                // The base step runs first, so if it throws, no locale is added.
                base.Execute();
                // The locale is handed back through context items rather than a return value.
                ContextItems.Add("iwFilePickerLocale", iwForms.Options.Locale);
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message, and the failure is reported only
                // through the return code.
                WProdCloudLog.PublishException(ExceptionType.ExceptionContext, ex, string.Empty);
                rtn = 1;
            }
            return rtn;
        }
        #endregion " Public Interface Support Functionality "
    }
}
