/*
 * Declares data-contract shapes for console and log messages, plus an enum naming a browser
 * context. Each DataMember attribute maps a property to a lowercase serialized key, and a log
 * message nests its level, source and text inside a single entry object.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Runtime.Serialization;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace iwForms
{
    #region WebView2ConsoleMessage definition Component
    [DataContract]
    public class WebView2ConsoleMessage
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
    }
    #endregion

    #region WebView2LogMessage, WebView2LogMessageEntry Component
    [DataContract]
    public class WebView2LogMessage
    {
        [DataMember(Name = "entry")]
        public WebView2LogMessageEntry Entry { get; set; }
    }

    [DataContract]
    public class WebView2LogMessageEntry
    {
        [DataMember(Name = "level")]
        public string Level { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }
    }
    #endregion

    /// <summary>
    /// WorkPane has the value zero, so an unset WBrowserContext reads as WorkPane.
    /// </summary>
    public enum WBrowserContext
    {
        WorkPane,
        Unknown,
    }
}
