using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A named value the server sent beside a profile.
    /// </summary>
    public class WAdditionalProperty : IWAdditionalProperty
    {
        public WAdditionalProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The named values the server sent beside a profile; names are matched exactly.
    /// </summary>
    public class WAdditionalProperties : IWAdditionalProperties
    {
        private readonly List<IWAdditionalProperty> _items = new List<IWAdditionalProperty>();

        public int Count => _items.Count;

        public void AddItem(string name, string value)
        {
            var known = _items.FirstOrDefault(p => p.Name == name);
            if (known != null)
                known.Value = value;
            else
                _items.Add(new WAdditionalProperty(name, value));
        }

        public IWAdditionalProperty ItemByName(string name) => _items.FirstOrDefault(p => p.Name == name);

        public void RemoveByName(string name) => _items.RemoveAll(p => p.Name == name);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>
    /// Option values by name, in the order they were added; enumerates KeyValuePair&lt;string,
    /// string&gt;.
    /// </summary>
    public class WOptionKeys : IWOptionKeys
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public int Count => _items.Count;

        public void Add(string name, string value)
        {
            _items.RemoveAll(p => p.Key == name);
            _items.Add(new KeyValuePair<string, string>(name, value));
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>
    /// A document's checkout, as the server's checkout JSON names it; missing dates are
    /// DateTime.MinValue.
    /// </summary>
    public class WCheckoutInfo
    {
        public string checkout_location { get; set; }

        public string checkout_path { get; set; }

        public string checkout_comment { get; set; }

        public DateTime checkout_due_date { get; set; }

        public DateTime checkout_date { get; set; }
    }

    /// <summary>
    /// A document type of the server and the file extension it stands for.
    /// </summary>
    public class WAppType : IWAppType
    {
        public WAppType(string id, string appExtension)
        {
            ID = id;
            App_Extension = appExtension;
        }

        public string ID { get; }

        public string App_Extension { get; }
    }

    /// <summary>
    /// The document types of a server; empty until they are added.
    /// </summary>
    public class WAppTypes : IWAppTypes
    {
        private readonly List<IWAppType> _items = new List<IWAppType>();

        public int Count => _items.Count;

        public void Add(IWAppType appType) => _items.Add(appType);

        public IWAppType ItemByApp_Extension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return null;
            extension = extension.TrimStart('.');
            return _items.FirstOrDefault(t => string.Equals(t.App_Extension?.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>
    /// What a command wants the next one to know about a document it put on disk; ToString gives
    /// the JSON that FromJson reads.
    /// </summary>
    public class WDocumentInteropContext : IWDocumentInteropContext
    {
        [JsonProperty("requested_profile")]
        public bool RequestedProfile { get; set; }

        [JsonProperty("open_this_version")]
        public bool OpenThisVersion { get; set; }

        [JsonProperty("printed_this_version")]
        public bool PrintedThisVersion { get; set; }

        /// <summary>
        /// The context of the JSON, or null when it is empty or not a context.
        /// </summary>
        public static WDocumentInteropContext FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                return JObject.Parse(json).ToObject<WDocumentInteropContext>();
            }
            catch (JsonException ex)
            {
                Log.Warn("not a document context: " + ex.Message);
                return null;
            }
        }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// The user logged in to a server.
    /// </summary>
    public class WUser : IWUser
    {
        public WUser(string id, string fullName, string email = null)
        {
            this.id = id;
            full_name = fullName;
            this.email = email;
        }

        public string id { get; }

        public string full_name { get; }

        public string email { get; }
    }
}
