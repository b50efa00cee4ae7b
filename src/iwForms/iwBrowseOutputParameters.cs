/*
 * Turns the JSON returned by the browse page into public fields by letting Json.NET's
 * PopulateObject match JSON property names to field names. When a nested output_data object has
 * content, its selected, profile and loc values replace the top-level ones as strings, and
 * database is taken from loc or else from the first selected entry. It also flags a server-switch
 * message and can test the stored JSON for a doc_profile object.
 */
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace iwForms
{
    public class iwBrowseOutputParameters
    {
        public string action;
        public string selected_objects = String.Empty;
        public string profile = String.Empty;
        public string location_object = String.Empty;
        public string message = String.Empty;
        public string selected;
        public string server = String.Empty;
        public string database;
        public string filename;
        public string filter;
        public string loc;
        private readonly string _outputParams;
        public JObject output_data;
        public bool isSwitchServerMessage;

        public iwBrowseOutputParameters(string jsonData, bool offline)
        {
            Log.TraceEnter("jsonData:" + jsonData);
            // When offline, ids are URL-decoded first; the stored string is what outputParams
            // returns and what ContainsDocProfile parses.
            _outputParams = offline ? Utils.UrlDecodeIdsInOutputParams(jsonData) : jsonData;
            // Invalid JSON throws out of the constructor; fields missing from the JSON keep their
            // initializers.
            JsonConvert.PopulateObject(_outputParams, this);
            Log.Debug("object populated");
            if (output_data != null && output_data.HasValues)
            {
                // A missing attribute yields an empty string through getAttributeAsString,
                // overwriting any top-level value.
                selected_objects = getAttributeAsString(output_data, "selected");
                profile = getAttributeAsString(output_data, "profile");
                location_object = getAttributeAsString(output_data, "loc");
                // Tries output_data.loc.database, then the database of the first selected entry;
                // any missing step leaves null.
                database = output_data["loc"]?["database"]?.ToString();
                if (String.IsNullOrEmpty(database))
                {
                    database = output_data["selected"]?.First?["database"]?.ToString();
                }
            }
            // True only for the exact message "switch_server" together with a non-empty server.
            isSwitchServerMessage = ("switch_server" == message) && !String.IsNullOrEmpty(server);
            Log.TraceExit();
        }

        public string outputParams
        {
            get
            {
                return _outputParams;
            }
        }


        /// <summary>
        /// Looks for an object at doc_profile, then at data.doc_profile; other shapes give false,
        /// and the empty catch turns parse errors into false as well.
        /// </summary>
        public bool ContainsDocProfile()
        {
            try
            {
                if (String.IsNullOrEmpty(this._outputParams))
                {
                    return false;
                }

                var json = JToken.Parse(_outputParams);
                if (json == null || json.Type != JTokenType.Object)
                {
                    return false;
                }

                var token = json.SelectToken("doc_profile");
                if (token != null && token.Type == JTokenType.Object)
                {
                    return true;
                }

                json = json.SelectToken("data");
                if (json == null || json.Type != JTokenType.Object)
                {
                    return false;
                }

                token = json.SelectToken("doc_profile");
                if (token != null && token.Type == JTokenType.Object)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Nested objects and arrays come back as their JSON text; null input, a missing attribute
        /// or an exception all give an empty string.
        /// </summary>
        private string getAttributeAsString(JObject obj, string attributeName)
        {
            Log.TraceEnter();
            string attrValue = String.Empty;
            if (obj != null)
            {
                try
                {
                    object attrObj = obj.Value<object>(attributeName);
                    if (attrObj != null)
                        attrValue = attrObj.ToString();
                }
                catch (Exception ex)
                {
                    Log.Error("getAttributeAsString Error", ex);
                }
            }
            Log.TraceExit();
            return attrValue;
        }
    }
}
