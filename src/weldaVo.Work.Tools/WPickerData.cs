using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// Asks the caller of a picker for a new token of a server whose session ran out.
    /// </summary>
    public delegate void WAuthRequiredEventHandler(object sender, WAuthRequiredEventArgs e);

    /// <summary>
    /// The server a picker needs a token for; the handler puts the token in AuthToken.
    /// </summary>
    public class WAuthRequiredEventArgs : EventArgs
    {
        public string ServerName { get; set; }

        public object AuthToken { get; set; }
    }

    /// <summary>
    /// The data a picker dialog and its caller exchange: the actions (buttons) it offers, the kinds
    /// of object it lets the user pick, its type filters, and the objects the page returned.
    /// </summary>
    public static class WPickerData
    {
        /// <summary>
        /// One picker action; the page knows it as "name@id" and answers with its id.
        /// </summary>
        public class WAction
        {
            public WAction(string name, uint id)
            {
                Name = name ?? string.Empty;
                ID = id;
            }

            public string Name { get; }

            public uint ID { get; }

            public override string ToString() => $"{Name}@{ID}";

            /// <summary>
            /// The action of a "name@id" entry; null when the entry has no numeric id after its
            /// last "@".
            /// </summary>
            public static WAction Parse(string entry)
            {
                int at = entry?.LastIndexOf('@') ?? -1;
                if (at < 0 || !uint.TryParse(entry.Substring(at + 1), out uint id))
                {
                    return null;
                }
                return new WAction(entry.Substring(0, at), id);
            }
        }

        /// <summary>
        /// The actions of a picker, in the order they are shown.
        /// </summary>
        public class WActions : List<WAction>
        {
            /// <summary>
            /// The actions as the "name@id" entries the forms keep.
            /// </summary>
            public ArrayList ToArrayList() => new ArrayList(this.Select(a => a.ToString()).ToArray());

            /// <summary>
            /// The action among the "name@id" entries whose id is id; null when none has it.
            /// </summary>
            public static WAction GetActionByID(ArrayList entries, uint id)
            {
                if (entries == null)
                {
                    return null;
                }
                return entries.Cast<object>().Select(e => WAction.Parse(e?.ToString())).FirstOrDefault(a => a != null && a.ID == id);
            }
        }

        /// <summary>
        /// An object the picker page returned (document, folder, workspace...), kept as its JSON.
        /// </summary>
        public class WObject
        {
            private readonly JObject _json;

            /// <summary>
            /// An empty or invalid JSON text gives an object without values.
            /// </summary>
            public WObject(string json)
                : this(Parse(json) as JObject)
            {
            }

            internal WObject(JObject json)
            {
                _json = json ?? new JObject();
            }

            /// <summary>
            /// The value of the named attribute (a string, a number, or a JSON array or object
            /// for lists); null when the object has no such attribute.
            /// </summary>
            public object GetValueByName(string name)
            {
                JToken token = _json[name];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return null;
                }
                return token is JValue value ? value.Value : token;
            }

            public override string ToString() => _json.ToString(Newtonsoft.Json.Formatting.None);

            internal static JToken Parse(string json)
            {
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }
                try
                {
                    return JToken.Parse(json);
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The objects the picker page returned: a JSON array of objects, or a single object.
        /// </summary>
        public class WObjects : List<WObject>
        {
            public WObjects(string json)
            {
                JToken token = WObject.Parse(json);
                if (token is JArray array)
                {
                    AddRange(array.OfType<JObject>().Select(o => new WObject(o)));
                }
                else if (token is JObject single && single.HasValues)
                {
                    Add(new WObject(single));
                }
            }
        }

        /// <summary>
        /// The users and groups a new document is shared with, as the save page returned them.
        /// </summary>
        public class WObjectPermissions
        {
            public object UserTrustees { get; private set; }

            public object GroupTrustees { get; private set; }

            public static WObjectPermissions CreateInstance(object userTrustees, object groupTrustees)
            {
                return new WObjectPermissions { UserTrustees = userTrustees, GroupTrustees = groupTrustees };
            }
        }

        /// <summary>
        /// The kinds of object ("document", "folder_shortcut"...) a picker lets the user select.
        /// </summary>
        public class WAllowedObjectSelectionTypes
        {
            private readonly List<string> _types;

            public WAllowedObjectSelectionTypes(ArrayList types)
            {
                _types = types?.Cast<object>().Select(t => t?.ToString()).ToList() ?? new List<string>();
            }

            public ArrayList ToArrayList() => new ArrayList(_types);
        }

        /// <summary>
        /// The kinds of location a browse picker lets the user select.
        /// </summary>
        public class WAllowedLocationSelectionTypes : WAllowedObjectSelectionTypes
        {
            public WAllowedLocationSelectionTypes(ArrayList types) : base(types)
            {
            }
        }

        /// <summary>
        /// The kinds of document an open picker lets the user select.
        /// </summary>
        public class WAllowedFileSelectionTypes : WAllowedObjectSelectionTypes
        {
            public WAllowedFileSelectionTypes(ArrayList types) : base(types)
            {
            }
        }

        /// <summary>
        /// The kinds of location a save picker lets the user save into.
        /// </summary>
        public class WAllowedSaveLocationSelectionTypes : WAllowedObjectSelectionTypes
        {
            public WAllowedSaveLocationSelectionTypes(ArrayList types) : base(types)
            {
            }
        }

        /// <summary>
        /// The type filters of a picker, each "label|types@index" as the page takes them.
        /// </summary>
        public class WTypeFilters
        {
            private readonly List<string> _filters;

            public WTypeFilters(ArrayList filters)
            {
                _filters = filters?.Cast<object>().Select(f => f?.ToString()).ToList() ?? new List<string>();
            }

            public ArrayList ToArrayList() => new ArrayList(_filters);
        }

        /// <summary>
        /// The type filters of an open picker.
        /// </summary>
        public class WOpenTypeFilters : WTypeFilters
        {
            public WOpenTypeFilters(ArrayList filters) : base(filters)
            {
            }
        }

        /// <summary>
        /// The type filters of a save or new-version picker.
        /// </summary>
        public class WSaveTypeFilters : WTypeFilters
        {
            public WSaveTypeFilters(ArrayList filters) : base(filters)
            {
            }
        }
    }
}
