/*
 * Reads work-pane settings from URL query parameters. Each field keeps its initializer when its
 * key is absent, with a few exceptions: locale falls back to Options.Locale, start falls back to
 * an empty string, and userId and customerId stay null. The restored flag is parsed from text with
 * a false fallback.
 */
using System.Collections.Specialized;
using weldaVo.Utilities;

namespace iwForms
{
    public class WorkPaneInputParameters : baseInputParameters
    {
        public string mode = "emm";
        public string locale = "en-US";
        public string protocol = "chromium";
        
        public string userId;
        public string customerId;

        public string undocked = "false";
        public string extensions = "true";
        public string desktop_filing = "true";
        public bool restored = false;
        public string start { get; set; } = "";
        
        public WorkPaneInputParameters(NameValueCollection queryParameters)
        {
            Log.TraceEnter();
            
            mode = queryParameters.Get("mode") ?? mode;
            protocol = queryParameters.Get("protocol") ?? protocol;
            extensions = queryParameters.Get("extensions") ?? extensions;
            locale = queryParameters.Get("locale") ?? Options.Locale;

            undocked = queryParameters.Get("undocked") ?? undocked; 
            userId = queryParameters.Get("userId");
            customerId = queryParameters.Get("customerId");
            desktop_filing = queryParameters.Get("desktop_filing") ?? desktop_filing;
            // A missing or empty value keeps false; otherwise the text is parsed, so "True" gives
            // true and "yes" gives false.
            restored = !string.IsNullOrEmpty(queryParameters.Get("restored")) ? ConvertToBoolean(queryParameters.Get("restored")) : restored;
            // Missing start becomes an empty string, so start is never null after construction.
            start = queryParameters.Get("start") ?? "";
            Log.TraceExit();
        }

        private bool ConvertToBoolean(string value)
        {
            Log.TraceEnter();
            // bool.TryParse ignores case and accepts only true or false; any other text gives
            // false.
            if (!bool.TryParse(value, out var ret))
            {
                ret = false;
            }

            Log.TraceExit();
            return ret;
        }
    }
}
