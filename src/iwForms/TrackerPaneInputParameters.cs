/*
 * Reads tracker-pane settings from URL query parameters, keeping the field defaults wherever a key
 * is absent.
 */
using System.Collections.Specialized;
using weldaVo.Utilities;

namespace iwForms
{
    public class TrackerPaneInputParameters : baseInputParameters
    {
        public string dms;
        public string from = "outlook";
        public string locale = "en-US";
        public string protocol = "chromium";
        public string userId;
        public string customerId;
        public string desktop_filing = "true";
        
        public TrackerPaneInputParameters(NameValueCollection queryParameters)
        {
            Log.TraceEnter();
            from = queryParameters.Get("from") ?? from;
            // No default applies here, so dms, userId and customerId are null when their keys are
            // absent.
            dms = queryParameters.Get("dms");
            protocol = queryParameters.Get("protocol") ?? protocol;
            // Unlike the other fields, a missing locale falls back to Options.Locale, so the
            // "en-US" initializer is always replaced.
            locale = queryParameters.Get("locale") ?? Options.Locale;
            userId = queryParameters.Get("userId");
            customerId = queryParameters.Get("customerId");
            desktop_filing = queryParameters.Get("desktop_filing") ?? desktop_filing;
            Log.TraceExit();
        }
    }
}
