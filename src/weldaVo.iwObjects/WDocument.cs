/*
 * Holds one document version. Most fields are read and written through WObject's attribute
 * accessors, keyed by WSProfileAttributeID, while workspace names, checkout location, virtual
 * state and file path are plain properties. The JSON constructor builds a profile through
 * WDocProfileManager and copies it in before setting server and path. The checkout checks build on
 * each other: checked out, then checked out by the login user of the document's server, then also
 * on this machine. IsOperationAllowed relies on these checks. WPartialDocument fills database,
 * number and version by parsing an id, which HasSameID then compares; WDocumentShortcut only
 * carries its target's facts.
 */
using System;
using System.Globalization;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A document version: its profile (the server's JSON fields by WSProfileAttributeID), the
    /// fields around it (workspace, checkout, links, access) and the local file it is kept in.
    /// </summary>
    public class WDocument : WObject, IWDocument
    {
        private IWWorkspace _workspace;

        public WDocument()
        {
            // Every constructor of this class and of WPartialDocument passes through here, so each
            // of them starts typed as a document.
            WSType = WSTypes.ImWSDOCUMENT;
        }

        /// <summary>
        /// The document a profile (JSON) describes, on the named server, kept in the local file.
        /// </summary>
        public WDocument(string jsonProfile, string serverName, string localFileName) : this()
        {
            // When the JSON yields no WDocument (null or another object type), nothing is copied
            // and the document keeps only its type, server name and file path.
            if (Com.weldaVo.iwCommandUtilities.WDocProfileManager.CreateDocumentObjectFromJToken(jsonProfile, null, localFileName) is WDocument profile)
            {
                CopyFrom(profile);
            }
            // Server name and path are set after CopyFrom, so they win over anything the profile
            // carried.
            ServerName = serverName;
            FilePath = localFileName;
        }

        public string Description
        {
            get => GetString(WSProfileAttributeID.imProfileDescription);
            set => SetAttributeByID(WSProfileAttributeID.imProfileDescription, value);
        }

        public string DocExtension
        {
            get => GetString(WSProfileAttributeID.imProfileDocExt);
            set => SetAttributeByID(WSProfileAttributeID.imProfileDocExt, value);
        }

        public string Type
        {
            get => GetString(WSProfileAttributeID.imProfileType);
            set => SetAttributeByID(WSProfileAttributeID.imProfileType, value);
        }

        public string Author
        {
            get => GetString(WSProfileAttributeID.imProfileAuthor);
            set => SetAttributeByID(WSProfileAttributeID.imProfileAuthor, value);
        }

        public string Class
        {
            get => GetString(WSProfileAttributeID.imProfileClass);
            set => SetAttributeByID(WSProfileAttributeID.imProfileClass, value);
        }

        public long DocNum
        {
            get => GetLong(WSProfileAttributeID.imProfileDocNum);
            set => SetAttributeByID(WSProfileAttributeID.imProfileDocNum, value);
        }

        public long VersionNumber
        {
            get => GetLong(WSProfileAttributeID.imProfileVersion);
            set => SetAttributeByID(WSProfileAttributeID.imProfileVersion, value);
        }

        public string FilePath { get; set; }

        public bool IsVirtual { get; set; }

        public string VirtualID { get; set; }

        public IWEnumVirtualDocumentType VirtualDocumentType { get; set; }

        /// <summary>
        /// A new version (its id names another version than its virtual id) gets the offline
        /// version id "offline!&lt;number&gt;.0" and keeps its id; a new document gets the offline
        /// id "offline!0.0" as both. A document offline already stays as it is.
        /// </summary>
        public bool MakeOffline()
        {
            // Only virtual documents can go offline; the ids of any other document are left
            // untouched and false is returned.
            if (!IsVirtual)
                return false;
            // A virtual id already starting with "offline!" returns true unchanged, so a second
            // call does nothing.
            if (VirtualID != null && VirtualID.StartsWith("offline!", StringComparison.OrdinalIgnoreCase))
                return true;
            // Example: DocNum 1234, ID "DB!1234.1" and a different VirtualID give VirtualID
            // "offline!1234.0" with ID kept. DocNum 0 with no save-as-new-version type gives
            // "offline!0.0" for both. A save-as-new-version document with DocNum 0 gets VirtualID
            // "offline!0.0" but keeps its ID.
            bool newVersion = VirtualDocumentType == IWEnumVirtualDocumentType.kVirtualDocSaveAsNewVersion
                || (DocNum > 0 && !string.IsNullOrEmpty(ID) && !string.Equals(ID, VirtualID, StringComparison.OrdinalIgnoreCase));
            if (newVersion)
                VirtualID = "offline!" + DocNum.ToString(CultureInfo.InvariantCulture) + ".0";
            else
                ID = VirtualID = "offline!0.0";
            return true;
        }

        public string workspace_id { get; set; }

        public string workspace_name { get; set; }

        /// <summary>
        /// The workspace set on the document, else one made of workspace_id and workspace_name.
        /// </summary>
        public IWWorkspace Workspace
        {
            get
            {
                // With nothing set and no workspace_id this returns null. Otherwise an unset
                // workspace is rebuilt on every read, so changes to the returned object are lost
                // unless it is assigned back.
                if (_workspace != null || string.IsNullOrEmpty(workspace_id))
                    return _workspace;
                return new WWorkspace { ID = workspace_id, Name = workspace_name, Database = Database, ServerName = ServerName };
            }
            set => _workspace = value;
        }

        public string Parent_ID { get; set; }

        public int IsLatest { get; set; }

        public string Latest { get; set; }

        public bool IsCheckedOut
        {
            // The checkout flag is the profile's IN_CICO attribute; in_use_by and
            // checkout_location in the checks below are read separately.
            get => GetBool(WSProfileAttributeID.imProfileIN_CICO);
            set => SetAttributeByID(WSProfileAttributeID.imProfileIN_CICO, value);
        }

        public DateTime checkout_date
        {
            get => GetDate(WSProfileAttributeID.imProfileCheckoutDate);
            set => SetDate(WSProfileAttributeID.imProfileCheckoutDate, value);
        }

        public DateTime checkout_due_date
        {
            get => GetDate(WSProfileAttributeID.imProfileCheckoutDueDate);
            set => SetDate(WSProfileAttributeID.imProfileCheckoutDueDate, value);
        }

        public string checkout_comments
        {
            get => GetString(WSProfileAttributeID.imProfileCheckoutComments);
            set => SetAttributeByID(WSProfileAttributeID.imProfileCheckoutComments, value);
        }

        public string checkout_path
        {
            get => GetString(WSProfileAttributeID.imProfileCheckoutPath);
            set => SetAttributeByID(WSProfileAttributeID.imProfileCheckoutPath, value);
        }

        public string checkout_location { get; set; }

        public string New_CheckoutPath { get; set; }

        public string DefaultSecurity
        {
            get => GetString(WSProfileAttributeID.imProfileDefaultSecurity);
            set => SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, value);
        }

        public DateTime CreateDate
        {
            get => GetDate(WSProfileAttributeID.imProfileCreateDate);
            set => SetDate(WSProfileAttributeID.imProfileCreateDate, value);
        }

        public DateTime EditDate
        {
            get => GetDate(WSProfileAttributeID.imProfileEditDate);
            set => SetDate(WSProfileAttributeID.imProfileEditDate, value);
        }

        public DateTime FileModifyDate
        {
            get => GetDate(WSProfileAttributeID.imProfileFileEditDate);
            set => SetDate(WSProfileAttributeID.imProfileFileEditDate, value);
        }

        public bool HasAttachment => GetBool(WSProfileAttributeID.imProfileHasAttachment);

        public bool IsHiPaa => GetBool(WSProfileAttributeID.imProfileIS_HIPAA);

        public string content_type { get; set; }

        public string Hash { get; set; }

        public bool HasweldaVoLink => !string.IsNullOrEmpty(IWL);

        /// <summary>
        /// Takes the other document's link, and its server when this one has none.
        /// </summary>
        public void InheritiMangeLink(IWDocument other)
        {
            // A null document, or one without a link, leaves this document's link as it is rather
            // than clearing it.
            if (other == null || !other.HasweldaVoLink)
                return;
            IWL = other.IWL;
            // The other document's server is taken only to fill an empty name, never to replace
            // one.
            if (string.IsNullOrEmpty(ServerName))
                ServerName = other.ServerName;
        }

        public WSAccessRights EffectiveRights { get; set; }

        public IWACLs documentSecurity { get; set; }

        public IWAdditionalProperties AdditionalProperties { get; } = new WAdditionalProperties();

        public WSProfileAttributeID[] RequiredFields { get; set; }

        public bool IsMostRecentActivity { get; set; }

        public int NativeTypeIndex { get; set; }

        public string NativeType { get; set; }

        public IWOptionKeys Operations { get; set; }

        /// <summary>
        /// A copy with its own profile; the access list, additional properties and operations
        /// are shared with this document.
        /// </summary>
        public WDocument Clone() => (WDocument)CloneObject();

        IWDocument IWDocument.Clone() => Clone();

        public string in_use_by
        {
            get => GetString(WSProfileAttributeID.imProfileIn_Use_By);
            set => SetAttributeByID(WSProfileAttributeID.imProfileIn_Use_By, value);
        }

        public long Size
        {
            get => GetLong(WSProfileAttributeID.imProfileSize);
            set => SetAttributeByID(WSProfileAttributeID.imProfileSize, value);
        }

        /// <summary>
        /// When Server is null, the login id is null and the comparison fails, so this is false.
        /// The user match ignores case.
        /// </summary>
        public bool IsDocumentCheckedOutByMe =>
            IsCheckedOut && !string.IsNullOrEmpty(in_use_by) && string.Equals(in_use_by, Server?.LoginUserID, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// checkout_location is a plain property, not a profile attribute, so it holds only what
        /// was assigned; it is matched against Environment.MachineName ignoring case.
        /// </summary>
        public bool IsCheckedout2CurrentLocation =>
            IsCheckedOut && string.Equals(checkout_location, Environment.MachineName, StringComparison.OrdinalIgnoreCase);

        public bool IsDocumentCheckedOutByMeAtThisDevice => IsDocumentCheckedOutByMe && IsCheckedout2CurrentLocation;

        public bool Is_Declared => GetBool(WSProfileAttributeID.imProfileIsDeclared);

        public bool Is_Archived => GetBool(WSProfileAttributeID.imProfileARC);

        public bool IsOfflineVirtual => IsVirtual && VirtualID != null && VirtualID.StartsWith("offline!", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Takes the other document's file type (WConstants.AdditionalProperty_FileType); none
        /// when it has none.
        /// </summary>
        public void UpdateEnumFileType(IWDocument other)
        {
            // A missing source document or file type removes this document's own entry, so no
            // stale type survives.
            string fileType = other?.AdditionalProperties?.ItemByName(WConstants.AdditionalProperty_FileType)?.Value;
            if (fileType == null)
                AdditionalProperties.RemoveByName(WConstants.AdditionalProperty_FileType);
            else
                AdditionalProperties.AddItem(WConstants.AdditionalProperty_FileType, fileType);
        }

        public bool IsOperationAllowed(IWEnumFileOperation operation, bool rightsOnly = false)
        {
            // Rights are refused only when they are strictly between ImAccessNone and
            // ImAccessRead_Write in the enum's order; ImAccessNone itself passes.
            if (EffectiveRights != WSAccessRights.ImAccessNone && EffectiveRights < WSAccessRights.ImAccessRead_Write)
                return false;
            // rightsOnly skips the checkout test. Otherwise a checkout blocks unless it is held by
            // the login user, on any machine.
            return rightsOnly || !IsCheckedOut || IsDocumentCheckedOutByMe;
        }

        public override bool HasSameID(IWObject other)
        {
            if (other == null)
                return false;
            // Number and version are compared only when both sides have a positive DocNum.
            // Database is compared, ignoring case, only when both sides name one. Example:
            // "DB!12.3" matches a document numbered 12 version 3 with no database.
            if (other is IWDocument doc && doc.DocNum > 0 && DocNum > 0)
                return doc.DocNum == DocNum && doc.VersionNumber == VersionNumber
                    && (string.IsNullOrEmpty(doc.Database) || string.IsNullOrEmpty(Database) || string.Equals(doc.Database, Database, StringComparison.OrdinalIgnoreCase));
            // Without numbers to compare, ids are matched ignoring case, and an empty id never
            // matches anything.
            return !string.IsNullOrEmpty(ID) && string.Equals(ID, other.ID, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A document known only by its id ("DATABASE!number.version"); the database, number and
    /// version are taken from the id.
    /// </summary>
    public class WPartialDocument : WDocument, IWPartialDocument
    {
        public WPartialDocument(string id)
        {
            // ID is stored before parsing, so an id that does not parse is still kept as given.
            ID = id;
            if (string.IsNullOrEmpty(id))
                return;
            // Example: "ACTIVE!1234.5" gives Database "ACTIVE", DocNum 1234 and VersionNumber 5.
            // With no '!', bang is -1 and the whole id is parsed as numbers; with '!' first, no
            // database is set.
            int bang = id.IndexOf('!');
            if (bang > 0)
                Database = id.Substring(0, bang);
            string numbers = id.Substring(bang + 1);
            int dot = numbers.LastIndexOf('.');
            // NumberStyles.None rejects signs and spaces. "12.3.4" splits at the last dot, so
            // "12.3" fails and neither number is set. A bad version after a good number still sets
            // DocNum.
            if (dot > 0 && long.TryParse(numbers.Substring(0, dot), NumberStyles.None, CultureInfo.InvariantCulture, out long number))
            {
                DocNum = number;
                if (long.TryParse(numbers.Substring(dot + 1), NumberStyles.None, CultureInfo.InvariantCulture, out long version))
                    VersionNumber = version;
            }
        }

        public WPartialDocument(string id, string database, string serverName) : this(id)
        {
            // A given database replaces the one parsed from the id only when it is non-empty, but
            // serverName is always assigned, even null.
            if (!string.IsNullOrEmpty(database))
                Database = database;
            ServerName = serverName;
        }
    }

    /// <summary>
    /// A shortcut to a document, with the facts of its target.
    /// </summary>
    public class WDocumentShortcut : WObject, IWDocumentShortcut
    {
        public WDocumentShortcut()
        {
            // Shortcuts carry their own WSType and keep the target's facts in plain properties,
            // not profile attributes.
            WSType = WSTypes.ImWSDocShortcut;
        }

        public string TargetDatabase { get; set; }

        public string TargetDoc_Type { get; set; }

        public long TargetDocument_Number { get; set; }

        public string TargetID { get; set; }

        public string TargetName { get; set; }

        public string TargetType { get; set; }

        public WSTypes TargetWSType { get; set; }
    }
}
