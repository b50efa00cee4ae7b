/*
 * Declares the delegate type used for browser crash notifications.
 */
using System;

namespace iwForms.Events.WDotNetBrowser
{
    public delegate void BrowserCrashedEventHandler(Object sender, EventArgs e);
}
