/*
 * Maps the host process name to a short application tag, restores a saved form size, and
 * URL-decodes item identifiers in a JSON result string. UrlDecodeIdsInOutputParams parses that
 * JSON, decodes the top-level "loc" value and the comma-separated "selected" value, then decodes
 * the ids of output_data's loc item and of each selected item. Each id first loses a
 * case-insensitive "offline!" prefix and is then URL-decoded. Exceptions are logged rather than
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.Utilities;

namespace iwForms
{
    public static partial class Utils
    {
        const string VERSION = "10.0";
        static string GetProcessName()
        {
            return Process.GetCurrentProcess().ProcessName;
        }
        public static string GetVersion()
        {
            return VERSION;
        }
        public static string GetHostName()
        {
            Log.TraceEnter();
            string hostName =  string.Empty;
            string processName = GetProcessName();
            Log.Info("Processname:"+processName);
            // Upper-casing makes the match case-insensitive, so "excel" and "EXCEL" both give
            // "excel". Any process name not listed gives "other".
            switch (processName.ToUpper())
            {
                case "WINWORD":
                    hostName = "word";
                    break;
                case "EXCEL":
                    hostName = "excel";
                    break;
                case "POWERPNT":
                    hostName = "powerpoint";
                    break;
                case "OUTLOOK":
                    hostName = "outlook";
                    break;
                case "ACROBAT":
                    hostName = "acrobat";
                    break;
                case "VISIO":
                    hostName = "visio";
                    break;
                case "WINPROJ":
                    hostName = "project";
                    break;
                default:
                    hostName = "other";
                    break;
            }
            
            Log.TraceExit();
            return hostName;
        }

        public static bool RestoreFormSizeAndLocation(string formName, baseWebForm form1)
        {
            Size preferredSize;
            // When nothing is restored, the form's PreferredFormSize is left as it was and false
            // is returned.
            bool restored = FormUtils.GetPreferredFormSizeAndLocation(formName, form1, out preferredSize);
            if (restored)
            {
                form1.PreferredFormSize = preferredSize;
            }
            return restored;
        }
        private static void urlDecodeItemId(dynamic item)
        {
            Log.TraceEnter();
            if (item != null)
            {
                try
                {
                    // Only items whose wstype is "workspace" or "document" are changed. A
                    // workspace has just its id decoded, while a document also has its
                    // workspace_id decoded. Items without a wstype are left alone.
                    dynamic wsType = item["wstype"];
                    if (wsType != null)
                    {
                        if (wsType.ToString() == "workspace")
                        {
                            item["id"] = urlDecode(item["id"].ToString());                            
                        }
                        else if (wsType.ToString() == "document")
                        {
                            item["id"] = urlDecode(item["id"].ToString());
                            item["workspace_id"] = urlDecode(item["workspace_id"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.FATAL, ex, ex.Message);
                }
            }
            Log.TraceExit();
        }
        private static string urlDecode(string value)
        {
            // The prefix is removed before decoding, so only a literal "offline!" at the start is
            // stripped.
            return System.Net.WebUtility.UrlDecode(StripLeadingBang(value));
        }
        public static string DecodeID(string value, bool multiple = false)
        {
            if (!multiple)
            {
                return urlDecode(value);
            }
            else
            {
                return DecodeIDs(value);
            }
        }
        private static string DecodeIDs(string value)
        {
            System.Collections.Generic.List<string> returnIds = new System.Collections.Generic.List<string>();
            // For example, "offline!a%20b,c" splits into "offline!a%20b" and "c". These decode to
            // "a b" and "c", which are rejoined as "a b,c".
            foreach (string id in value.Split(','))
            {
                returnIds.Add(urlDecode(id));
            }
            return string.Join(",", returnIds.ToArray());
        }

        private static string StripLeadingBang(string value)
        {
            if (value.ToLower().StartsWith("offline!"))
            {
                // 8 is the length of "offline!". The comparison is case-insensitive, so
                // "Offline!x" also becomes "x".
                return value.Substring(8);
            }
            return value;
        }

        private static void urlDecodeAttributeValue(JObject outputData, string attributeName, bool multiple = false)
        {
            Log.TraceEnter();
            try
            {
                JToken val = outputData[attributeName];
                if (val != null)
                {
                    // A missing attribute is skipped. A present value is replaced with its decoded
                    // string. With multiple set, each comma-separated part is decoded on its own.
                    outputData[attributeName] = DecodeID(outputData[attributeName].ToString(), multiple);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.FATAL, ex, ex.Message);
            }
            Log.TraceExit();
        }
        public static string UrlDecodeIdsInOutputParams(string outputParams)
        {
            Log.TraceEnter();
            var result = outputParams;
            try
            {
                JObject outdata = JObject.Parse(outputParams);
                urlDecodeAttributeValue(outdata, "loc");
                urlDecodeAttributeValue(outdata, "selected", true);
                JToken actionAttributeValue = outdata["action"];
                // A missing action or a "cancel" action skips the nested decoding and the
                // re-serialization, so the original string is returned.
                if (actionAttributeValue != null && actionAttributeValue.ToString() != "cancel")
                {
                    // If output_data or its selected list is missing, indexing or iterating
                    // throws. That is caught below, and the original outputParams is returned.
                    urlDecodeItemId(outdata["output_data"]["loc"]);
                    foreach (JToken f in outdata["output_data"]["selected"])
                    {
                        urlDecodeItemId(f);
                    }
                    // The decoded JSON is re-serialized here, so its formatting can differ from
                    // the input string.
                    result = outdata.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.FATAL, ex, ex.Message);
            }
            Log.TraceExit();
            return result;
        }
    }
}
