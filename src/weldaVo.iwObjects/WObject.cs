using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A server object and its profile. The profile's attributes are kept by
    /// WSProfileAttributeID, each in its own type: dates as DateTime, flags as bool, numbers
    /// (document number, version, size, retain days) as long, the others as text. Values may be
    /// given as JSON tokens; a JSON null removes the attribute.
    /// </summary>
    public class WObject : IWObject
    {
        private static readonly HashSet<WSProfileAttributeID> DateAttributes = new HashSet<WSProfileAttributeID>
        {
            WSProfileAttributeID.imProfileCreateDate, WSProfileAttributeID.imProfileEditDate,
            WSProfileAttributeID.imProfileEditProfileDate, WSProfileAttributeID.imProfileUpdateDate,
            WSProfileAttributeID.imProfileFileCreateDate, WSProfileAttributeID.imProfileFileEditDate,
            WSProfileAttributeID.imProfileCheckoutDate, WSProfileAttributeID.imProfileCheckoutDueDate,
            WSProfileAttributeID.imProfileSentDate,
            WSProfileAttributeID.imProfileCustomDate1, WSProfileAttributeID.imProfileCustomDate2,
            WSProfileAttributeID.imProfileCustomDate3, WSProfileAttributeID.imProfileCustomDate4,
        };

        private static readonly HashSet<WSProfileAttributeID> BoolAttributes = new HashSet<WSProfileAttributeID>
        {
            WSProfileAttributeID.imProfileIS_IN_USE, WSProfileAttributeID.imProfileIN_CICO,
            WSProfileAttributeID.imProfileARC, WSProfileAttributeID.imProfileIsRelated,
            WSProfileAttributeID.imProfileIsDeclared, WSProfileAttributeID.imProfileIS_RESTORABLE,
            WSProfileAttributeID.imProfileIndexable, WSProfileAttributeID.imProfileHasAttachment,
            WSProfileAttributeID.imProfileIS_HIPAA, WSProfileAttributeID.imProfileIsExternal,
            WSProfileAttributeID.imProfileExternalAsNormal,
            WSProfileAttributeID.imProfileCustomBool1, WSProfileAttributeID.imProfileCustomBool2,
            WSProfileAttributeID.imProfileCustomBool3, WSProfileAttributeID.imProfileCustomBool4,
        };

        private static readonly HashSet<WSProfileAttributeID> NumberAttributes = new HashSet<WSProfileAttributeID>
        {
            WSProfileAttributeID.imProfileDocNum, WSProfileAttributeID.imProfileVersion,
            WSProfileAttributeID.imProfileSize, WSProfileAttributeID.imProfileRetainDays,
        };

        /// <summary>
        /// The attributes that other names of WSProfileAttributeID stand for.
        /// </summary>
        private static readonly Dictionary<WSProfileAttributeID, WSProfileAttributeID> OtherNames = CreateOtherNames();

        private Dictionary<WSProfileAttributeID, object> _attributes = new Dictionary<WSProfileAttributeID, object>();
        private HashSet<WSProfileAttributeID> _changed = new HashSet<WSProfileAttributeID>();

        public WObject()
        {
        }

        public WObject(string database, string id)
        {
            Database = database;
            ID = id;
        }

        public WObject(string database, string id, string serverName) : this(database, id)
        {
            ServerName = serverName;
        }

        /// <summary>
        /// The object the id names, on no particular server.
        /// </summary>
        public static IWObject FromID(string id) => FromID(id, null);

        /// <summary>
        /// The object the id names, on the named server: a document for "DATABASE!number.version",
        /// else an object of the id's library.
        /// </summary>
        public static IWObject FromID(string id, string serverName)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            int bang = id.IndexOf('!');
            IWObject wObject = id.IndexOf('.', bang + 1) > 0 ? new WPartialDocument(id)
                : new WObject(bang > 0 ? id.Substring(0, bang) : null, id);
            wObject.ServerName = serverName;
            return wObject;
        }

        public string ID { get; set; }

        public string Database
        {
            get => GetString(WSProfileAttributeID.imProfileDatabase);
            set => SetAttributeByID(WSProfileAttributeID.imProfileDatabase, value);
        }

        public string ServerName { get; set; }

        public IWWeldaVoServer Server => WServerMgr.Instance.GetServer(this);

        public string InternalID { get; set; }

        public string IWL { get; set; }

        public WSTypes WSType { get; set; }

        /// <summary>
        /// While true, every attribute set is marked changed (IsAttributeValueChanged).
        /// </summary>
        public bool Track_Change { get; set; }

        public object GetAttributeValueByID(WSProfileAttributeID attributeId)
        {
            attributeId = Canonical(attributeId);
            return _attributes.TryGetValue(attributeId, out object value) ? value : null;
        }

        public void SetAttributeByID(WSProfileAttributeID attributeId, object value)
        {
            attributeId = Canonical(attributeId);
            if (Track_Change)
                _changed.Add(attributeId);
            object converted = Convert(attributeId, value);
            if (converted == null)
                _attributes.Remove(attributeId);
            else
                _attributes[attributeId] = converted;
        }

        public bool IsAttributeValueChanged(WSProfileAttributeID attributeId) => _changed.Contains(Canonical(attributeId));

        /// <summary>
        /// The same id, ignoring case (a document also compares its number and version).
        /// </summary>
        public virtual bool HasSameID(IWObject other) =>
            other != null && !string.IsNullOrEmpty(ID) && string.Equals(ID, other.ID, StringComparison.OrdinalIgnoreCase);

        public void ResetTrackChanges() => _changed.Clear();

        public override string ToString() => ID;

        /// <summary>
        /// A copy with its own profile.
        /// </summary>
        protected WObject CloneObject()
        {
            var copy = (WObject)MemberwiseClone();
            copy._attributes = new Dictionary<WSProfileAttributeID, object>(_attributes);
            copy._changed = new HashSet<WSProfileAttributeID>(_changed);
            return copy;
        }

        /// <summary>
        /// Takes over the state of another object of this kind (its profile copied), as the
        /// constructors that build an object from JSON do with the object the JSON gives.
        /// </summary>
        protected void CopyFrom(WObject source)
        {
            for (Type type = GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (!type.IsInstanceOfType(source))
                    continue;
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    field.SetValue(this, field.GetValue(source));
                }
            }
            _attributes = new Dictionary<WSProfileAttributeID, object>(source._attributes);
            _changed = new HashSet<WSProfileAttributeID>(source._changed);
        }

        protected string GetString(WSProfileAttributeID attributeId) => GetAttributeValueByID(attributeId) as string;

        protected bool GetBool(WSProfileAttributeID attributeId) => GetAttributeValueByID(attributeId) as bool? ?? false;

        protected long GetLong(WSProfileAttributeID attributeId) => GetAttributeValueByID(attributeId) as long? ?? 0L;

        /// <summary>
        /// The date, or DateTime.MinValue when the profile has none.
        /// </summary>
        protected DateTime GetDate(WSProfileAttributeID attributeId) => GetAttributeValueByID(attributeId) as DateTime? ?? DateTime.MinValue;

        /// <summary>
        /// Sets a date; DateTime.MinValue removes it.
        /// </summary>
        protected void SetDate(WSProfileAttributeID attributeId, DateTime value)
        {
            SetAttributeByID(attributeId, value == DateTime.MinValue ? (object)null : value);
        }

        private static WSProfileAttributeID Canonical(WSProfileAttributeID attributeId)
        {
            return OtherNames.TryGetValue(attributeId, out WSProfileAttributeID canonical) ? canonical : attributeId;
        }

        private static Dictionary<WSProfileAttributeID, WSProfileAttributeID> CreateOtherNames()
        {
            var names = new Dictionary<WSProfileAttributeID, WSProfileAttributeID>
            {
                [WSProfileAttributeID.IW_ATTR_CUSTOM25] = WSProfileAttributeID.imProfileCustomBool1,
                [WSProfileAttributeID.DOCUMENT_COMMENT] = WSProfileAttributeID.imProfileComment,
                [WSProfileAttributeID.iwattr_comment] = WSProfileAttributeID.imProfileComment,
                [WSProfileAttributeID.PROF_NAME] = WSProfileAttributeID.imProfileName,
                [WSProfileAttributeID.PROF_OWNER_NAME] = WSProfileAttributeID.imProfileAuthorDescription,
                [WSProfileAttributeID.PROF_CLIENT_MATTER_CREATE_DATE] = WSProfileAttributeID.imProfileCreateDate,
                [WSProfileAttributeID.iwattr_create_date] = WSProfileAttributeID.imProfileCreateDate,
                [WSProfileAttributeID.iwattr_edit_date] = WSProfileAttributeID.imProfileEditDate,
                [WSProfileAttributeID.iwAttrCreationDate] = WSProfileAttributeID.imProfileFileCreateDate,
                [WSProfileAttributeID.iwdmCreated] = WSProfileAttributeID.imProfileFileCreateDate,
                [WSProfileAttributeID.iwAttrModifyDate] = WSProfileAttributeID.imProfileFileEditDate,
                [WSProfileAttributeID.iwdmEdited] = WSProfileAttributeID.imProfileFileEditDate,
            };
            // CUST1 to CUST30 are custom1 to custom30, which imProfileCustom1 to imProfileCustom30 hold in order.
            for (int i = 0; i < 30; i++)
                names[WSProfileAttributeID.CUST1 + i] = WSProfileAttributeID.imProfileCustom1 + i;
            return names;
        }

        /// <summary>
        /// The value in the attribute's type, or null for no value. A value that does not convert
        /// is dropped with a warning.
        /// </summary>
        private static object Convert(WSProfileAttributeID attributeId, object value)
        {
            if (value is JToken token)
            {
                if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                    return null;
                value = token is JValue jvalue ? jvalue.Value : token.ToString(Formatting.None);
            }
            if (value == null)
                return null;
            try
            {
                if (DateAttributes.Contains(attributeId))
                {
                    switch (value)
                    {
                        case DateTime date:
                            return date;
                        case DateTimeOffset offset:
                            return offset.UtcDateTime;
                        case string text:
                            return string.IsNullOrWhiteSpace(text) ? (object)null
                                : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    }
                    return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                }
                if (BoolAttributes.Contains(attributeId))
                {
                    if (value is string text)
                        return string.IsNullOrWhiteSpace(text) ? (object)null : bool.Parse(text.Trim());
                    return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                }
                if (NumberAttributes.Contains(attributeId))
                {
                    if (value is string text && string.IsNullOrWhiteSpace(text))
                        return null;
                    return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                Log.Warn($"{attributeId}: '{value}' is not a value of this attribute");
                return null;
            }
            if (value is string)
                return value;
            if (value is DateTime dateText)
                return dateText.ToString("o", CultureInfo.InvariantCulture);
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A list of server objects, in the order they were added.
    /// </summary>
    public class WObjects : IWObjects
    {
        private readonly List<IWObject> _items = new List<IWObject>();

        public WObjects()
        {
        }

        /// <summary>
        /// The objects of a JSON array (or a single object) as a picker returns them: documents,
        /// folders, workspaces and shortcuts, each on the named server. Entries of unknown kind are
        /// left out.
        /// </summary>
        public WObjects(string json, string serverName)
        {
            JToken token = string.IsNullOrWhiteSpace(json) ? null : JToken.Parse(json);
            foreach (JToken item in token is JArray array ? (IEnumerable<JToken>)array : token is JObject ? new[] { token } : new JToken[0])
            {
                string wstype = (string)item["wstype"];
                IWObject wObject = string.Equals(wstype, "document", StringComparison.OrdinalIgnoreCase)
                    ? Com.weldaVo.iwCommandUtilities.WDocProfileManager.CreateDocumentObjectFromJToken(item.ToString())
                    : Com.weldaVo.iwCommandUtilities.WDocProfileManager.CreateWObjectFromJToken(item);
                if (wObject == null)
                {
                    Log.Warn($"an object of unknown kind '{wstype}' was left out");
                    continue;
                }
                wObject.ServerName = serverName;
                _items.Add(wObject);
            }
        }

        public int Count => _items.Count;

        public IWObject Item(int index) => _items[index];

        public void AddItem(IWObject wObject) => _items.Add(wObject);

        public void Clear() => _items.Clear();

        /// <summary>
        /// Newest first by WDatetimeComparer; objects it finds equal keep their order.
        /// </summary>
        public void DescendingSort()
        {
            var comparer = new WDatetimeComparer();
            var sorted = _items.OrderBy(o => o, Comparer<IWObject>.Create(comparer.Compare)).ToList();
            _items.Clear();
            _items.AddRange(sorted);
        }

        public IWObjects GetSubList(int start, int count)
        {
            var sub = new WObjects();
            foreach (IWObject wObject in _items.Skip(Math.Max(start, 0)).Take(Math.Max(count, 0)))
                sub.AddItem(wObject);
            return sub;
        }

        /// <summary>
        /// The objects of the type; iwFile, ImWSDOCUMENT and weldaVo_IsDocumentObject take the documents.
        /// </summary>
        public IWObjects Filter(WSTypes type)
        {
            var kept = new WObjects();
            bool documents = type == WSTypes.iwFile || type == WSTypes.ImWSDOCUMENT || type == WSTypes.weldaVo_IsDocumentObject;
            foreach (IWObject wObject in _items.Where(o => documents ? o is IWDocument : o.WSType == type))
                kept.AddItem(wObject);
            return kept;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
