using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The login form that asks for the server address.
    /// </summary>
    public interface IfiwLoginForm : IfiwForm
    {
        string BaseWebAddress { get; set; }

        List<string> Serverlist { get; set; }

        /// <summary>
        /// A non-empty message shows the form's warning.
        /// </summary>
        string SetLoginErrorInfo { set; }
    }

    /// <summary>
    /// Result codes of the commands' Execute.
    /// </summary>
    public enum iwResult
    {
        iwSuccess = 0,
        iwError = -1,
    }
}
