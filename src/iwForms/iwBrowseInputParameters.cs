/*
 * Gathers the parameters for a browse page from query-string values, a starting profile JSON
 * string, an optional server list and a start object. Field initializers run before the
 * constructor body, so each default is already in place when a query value is missing. Two
 * override rules are used: "??" keeps the default only when the key is absent, so an empty value
 * replaces it with an empty string, while the String.IsNullOrEmpty checks keep the default for
 * empty values too.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using weldaVo.iwObjects;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace iwForms
{
    public class iwBrowseInputParameters : baseInputParameters
    {
        /// <summary>
        /// TryParse accepts "true" or "false" in any letter case; anything else, such as "yes" or
        /// "1", becomes false.
        /// </summary>
        private bool ConvertToBoolean(string value)
        {
            Log.TraceEnter();
            if (!Boolean.TryParse(value, out bool convertedValue))
            {
                convertedValue = false;
            }
            Log.TraceExit();
            return convertedValue;
        }

        public iwBrowseInputParameters(NameValueCollection queryParameters, string startingProfile, IWFormServerList serverList, iwStartObject _startObject)
        {
            Log.TraceEnter();
            // Empty "actions" keeps "Select", whereas an empty "buttons" value below replaces its
            // default with an empty string.
            actions = !String.IsNullOrEmpty(queryParameters.Get("actions")) ? queryParameters.Get("actions") : actions;
            buttons = queryParameters.Get("buttons") ?? buttons;
            dfindex = queryParameters.Get("dfindex") ?? dfindex;
            filename = queryParameters.Get("filename") ?? filename;
            // Kept as lowercased text rather than a boolean, so "TRUE" is stored as "true".
            local = !String.IsNullOrEmpty(queryParameters.Get("local")) ? queryParameters.Get("local").ToLower() : local;
            mode = queryParameters.Get("mode") ?? mode;
            // Once present, the value is parsed, so "yes" yields false instead of keeping the
            // default.
            multiselect = !String.IsNullOrEmpty(queryParameters.Get("multiselect")) ? ConvertToBoolean(queryParameters.Get("multiselect")) : multiselect;
            multiselectVersion = !String.IsNullOrEmpty(queryParameters.Get("multiselectVersion")) ? ConvertToBoolean(queryParameters.Get("multiselectVersion")) : multiselectVersion;
            start = queryParameters.Get("start") ?? start;
            startdoc = queryParameters.Get("startdoc") ?? startdoc;
            // Split on commas without trimming: "folder, document" gives "folder" and " document".
            types = !String.IsNullOrEmpty(queryParameters.Get("types")) ? queryParameters.Get("types").Split(',') : types;
            typefilters = queryParameters.Get("typefilters") ?? typefilters;
            excludeReadOnly = !String.IsNullOrEmpty(queryParameters.Get("excludeReadOnly")) ? queryParameters.Get("excludeReadOnly").ToLower() : excludeReadOnly;
            // Parsed into a JObject, or null when startingProfile is empty, replacing the
            // String.Empty initializer either way; invalid JSON makes JObject.Parse throw out of
            // the constructor.
            profile = !String.IsNullOrEmpty(startingProfile) ? JObject.Parse(startingProfile) : null;
            // The "en-US" initializer is always overwritten: with the query value, else
            // Options.Locale, which may itself be null.
            locale = queryParameters.Get("locale") ?? Options.Locale;
            start_object = _startObject;
            // Without a server list, servers stays null and current_server stays empty.
            if (serverList != null)
            {
                servers = serverList.servers;
                current_server = serverList.current_server;
            }
            userId = !String.IsNullOrEmpty(queryParameters.Get("userId")) ? queryParameters.Get("userId") : userId;
            customerId = !String.IsNullOrEmpty(queryParameters.Get("customerId")) ? queryParameters.Get("customerId") : customerId;
            folder_type = queryParameters.Get("folder_type") ?? String.Empty;
            Log.TraceExit();
        }

        public string actions = "Select";
        public string buttons = String.Empty;
        public bool multiselect;
        public bool multiselectVersion;
        public object start_object;
        public string[] types = new string[] { "document", "document_shortcut" };
        public string mode = String.Empty;
        public string typefilters = String.Empty;
        public string start = String.Empty;
        public string filename = String.Empty;
        public string dfindex = String.Empty;
        public string startdoc = String.Empty;
        public string local = "false";
        public string excludeReadOnly = "false";
        public object profile = String.Empty;
        public string locale = "en-US";
        public string[] servers;
        public string current_server = String.Empty;
        public string userId = String.Empty;
        public string customerId = String.Empty;
        public string folder_type = String.Empty;
    }
}
