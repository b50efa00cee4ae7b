/*
 * Lets a task-panel script trigger document actions through COM. The script either calls the named
 * methods (compare, open, edit_profile, unauthorized) with an object whose data member carries the
 * fields, or assigns a JSON string to OutputParameters, whose message field selects the same
 * actions plus text replacement and navigation. Both paths forward to the injected
 * IWTaskPanelActionHandler, and are skipped when it is null. Token failures raise OnUnauthorized.
 * InputParameters holds a compact JSON object for the script to read.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace iwForms
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A11FC53E-2166-4CA6-8B2D-B53DF85F4516")]
    [ProgId("Com.weldaVo.WorkOfficeAddIn.TaskPanelScriptDispatcher")]
    public class TaskPanelScriptDispatcher
    {
        /// <summary>
        /// Compact JSON with a text property and an optional id, or an empty string when the last
        /// text given was null or empty.
        /// </summary>
        private string _cfInputParams;
        private readonly IWTaskPanelActionHandler _taskPanelActionHandler;

        public delegate void UnauthorizedHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by unauthorized for an InvalidToken code, and by OutputParameters when type or
        /// message is "unauthorized".
        /// </summary>
        public event UnauthorizedHandler OnUnauthorized;

        public TaskPanelScriptDispatcher(IWTaskPanelActionHandler taskPanelActionHandler)
        {
            _taskPanelActionHandler = taskPanelActionHandler;
        }

        public void compare(object parameters)
        {
            // Members are bound at run time through dynamic, so the script object must expose data
            // with these names.
            string versionId = ((dynamic)parameters).data.versionId;
            string profile = ((dynamic)parameters).data.profile;
            _taskPanelActionHandler?.TaskPanelCompare(versionId, profile);
        }

        public void open(object parameters)
        {
            string versionId = ((dynamic)parameters).data.versionId;

            _taskPanelActionHandler?.TaskPanelOpen(versionId);
        }

        public void edit_profile(object parameters)
        {
            string profile = ((dynamic)parameters).data.profile;
            string checkoutInfo = ((dynamic)parameters).data.checkout_info;
            string workspaceInfo = ((dynamic)parameters).data.workspace_info;

            _taskPanelActionHandler?.TaskPanelEditProfile(profile, checkoutInfo, workspaceInfo);
        }

        public void unauthorized(object parameters)
        {
            var code = ((dynamic)parameters).data.code;
            // Only the exact code InvalidToken raises the event; any other code is ignored.
            if (code == "InvalidToken")
            {
                OnUnauthorized?.Invoke(this, new EventArgs());
            }
        }

        public void SetInputParameters(string id, string clause)
        {
            // An empty clause clears the parameters to an empty string whatever the id.
            _cfInputParams = ToJson(id, clause);
        }

        public string InputParameters
        {
            get
            {
                return _cfInputParams;
            }
            set
            {
                // Values set through the property never carry an id.
                _cfInputParams = ToJson(string.Empty, value);
            }
        }

        public dynamic OutputParameters
        {
            get
            {
                // The getter returns an empty JSON object whatever was last assigned.
                return "{}";
            }
            set
            {
                ProcessOutputParameters(value);
            }
        }

        private void ProcessOutputParameters(dynamic value)
        {
            string type = GetStringFromJson(value, "type");
            // A type of "unauthorized", compared case-insensitively, wins before message is read.
            if (!string.IsNullOrWhiteSpace(type) && string.Compare(type, "unauthorized", true) == 0)
            {
                OnUnauthorized?.Invoke(this, new EventArgs());
                return;
            }

            string message = GetStringFromJson(value, "message");
            // Missing or unparsable JSON yields an empty message, so nothing happens; unknown
            // messages also fall through every branch.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (string.Compare(message, "unauthorized", true) == 0)
            {
                OnUnauthorized?.Invoke(this, new EventArgs());
            }
            else if (string.Compare(message, "open", true) == 0)
            {
                // Missing fields reach the handler as empty strings, not null.
                _taskPanelActionHandler?.TaskPanelOpen(GetStringFromJson(value, "versionId"));
            }
            else if (string.Compare(message, "compare", true) == 0)
            {
                _taskPanelActionHandler?.TaskPanelCompare(GetStringFromJson(value, "versionId"), GetStringFromJson(value, "profile"));
            }
            else if (string.Compare(message, "edit_profile", true) == 0)
            {
                _taskPanelActionHandler?.TaskPanelEditProfile(GetStringFromJson(value, "profile"), GetStringFromJson(value, "checkout_info"), GetStringFromJson(value, "workspace_info"));
            }
            else if (string.Compare(message, "select_text", true) == 0)
            {
                _taskPanelActionHandler?.TaskPanelReplaceClauses(GetStringFromJson(value, "text"));
            }
            else if (string.Compare(message, "where_filed_navigate", true) == 0)
            {
                _taskPanelActionHandler?.TaskPanelNavigate(GetStringFromJson(value, "start_object"));
            }
        }

        /// <summary>
        /// For example, ToJson(" 7 ", " abc ") gives {"id":"7","text":"abc"}, and ToJson("", "x")
        /// gives {"text":"x"}.
        /// </summary>
        private string ToJson(string id, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            using (var sw = new StringWriter(new StringBuilder()))
            {
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Formatting.None;
                    writer.WriteStartObject();

                    if (!string.IsNullOrEmpty(id))
                    {
                        writer.WritePropertyName("id");
                        writer.WriteValue(id.Trim());
                    }

                    writer.WritePropertyName("text");
                    writer.WriteValue(value.Trim());

                    writer.WriteEndObject();

                    // The object is already closed by WriteEndObject, so the buffer holds the
                    // complete text before the writer is closed.
                    var parameters = sw.ToString();
                    writer.Close();
                    return parameters;
                }
            }
        }

        /// <summary>
        /// Parses the whole string on each call and swallows any parse error, returning an empty
        /// string. SelectToken takes a JSON path, so dotted names reach nested values. A string
        /// value comes back without quotes, while an object or array comes back as its JSON text.
        /// </summary>
        private string GetStringFromJson(string value, string attributeName)
        {
            try
            {
                var jToken = JToken.Parse(value);
                if (jToken != null)
                {
                    var type = jToken.SelectToken(attributeName);
                    if (type != null)
                    {
                        return type.ToString();
                    }
                }
            }
            catch 
            { 
            }

            return string.Empty;
        }
    }
}
