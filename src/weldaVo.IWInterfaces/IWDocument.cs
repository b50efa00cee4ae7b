using System;
using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// An object on a document server: a document, folder, workspace or shortcut. Its profile is a
    /// set of attributes read and written by WSProfileAttributeID.
    /// </summary>
    public interface IWObject
    {
        /// <summary>
        /// The server's id of the object, as "DATABASE!number" or, for a document version,
        /// "DATABASE!number.version".
        /// </summary>
        string ID { get; set; }

        /// <summary>
        /// The library (database) the object lives in.
        /// </summary>
        string Database { get; set; }

        /// <summary>
        /// The display name of the server the object came from.
        /// </summary>
        string ServerName { get; set; }

        /// <summary>
        /// The known server whose display name is ServerName (else the one its internal id names),
        /// or null.
        /// </summary>
        IWWeldaVoServer Server { get; }

        /// <summary>
        /// The id made unique across servers ("server:id"), or null.
        /// </summary>
        string InternalID { get; }

        /// <summary>
        /// The object's weldaVo link ("iwl:dms=...&amp;&amp;lib=...&amp;&amp;num=...").
        /// </summary>
        string IWL { get; set; }

        WSTypes WSType { get; set; }

        /// <summary>
        /// The attribute's value, or null when the profile does not hold it.
        /// </summary>
        object GetAttributeValueByID(WSProfileAttributeID attributeId);

        /// <summary>
        /// Sets the attribute; null, or a JSON null, removes it.
        /// </summary>
        void SetAttributeByID(WSProfileAttributeID attributeId, object value);

        /// <summary>
        /// True when the object is the same one: for documents the same version of the same
        /// document (same library, number and version), else the same id.
        /// </summary>
        bool HasSameID(IWObject other);
    }

    /// <summary>
    /// A list of server objects.
    /// </summary>
    public interface IWObjects : IEnumerable
    {
        int Count { get; }

        IWObject Item(int index);

        void AddItem(IWObject wObject);

        void Clear();

        /// <summary>
        /// Sorts the list newest first: documents by edit date (checked-out ones by checkout
        /// date), workspaces by activity date.
        /// </summary>
        void DescendingSort();

        /// <summary>
        /// A new list of count objects from start on (fewer at the end of the list).
        /// </summary>
        IWObjects GetSubList(int start, int count);

        /// <summary>
        /// A new list of the objects of the type (iwFile, ImWSDOCUMENT, weldaVo_IsDocumentObject: the documents, e-mails too).
        /// </summary>
        IWObjects Filter(WSTypes type);
    }

    /// <summary>
    /// A version of a document on the server, or a virtual one not uploaded yet, with the local
    /// file it is kept in.
    /// </summary>
    public interface IWDocument : IWObject
    {
        /// <summary>
        /// The document's name (the profile's "name").
        /// </summary>
        string Description { get; set; }

        string DocExtension { get; set; }

        /// <summary>
        /// The server's document type, such as WORDX.
        /// </summary>
        string Type { get; set; }

        string Author { get; set; }

        string Class { get; }

        long DocNum { get; set; }

        long VersionNumber { get; set; }

        /// <summary>
        /// The local file of the document.
        /// </summary>
        string FilePath { get; set; }

        /// <summary>
        /// True for a document reserved on the server (or offline) and not uploaded yet.
        /// </summary>
        bool IsVirtual { get; set; }

        string VirtualID { get; set; }

        IWEnumVirtualDocumentType VirtualDocumentType { get; }

        /// <summary>
        /// Makes the virtual document one that is kept offline until it is saved to the server;
        /// false when the document is not virtual.
        /// </summary>
        bool MakeOffline();

        string workspace_id { get; set; }

        string workspace_name { get; set; }

        /// <summary>
        /// The workspace the document is filed in, or null.
        /// </summary>
        IWWorkspace Workspace { get; }

        string Parent_ID { get; set; }

        /// <summary>
        /// 1 when this is the latest version, else -1 (0 when not known).
        /// </summary>
        int IsLatest { get; set; }

        /// <summary>
        /// The id of the latest version.
        /// </summary>
        string Latest { get; set; }

        bool IsCheckedOut { get; }

        DateTime checkout_date { get; set; }

        DateTime checkout_due_date { get; set; }

        string checkout_comments { get; set; }

        /// <summary>
        /// The path the checkout is to move to when the document is saved elsewhere, or empty.
        /// </summary>
        string New_CheckoutPath { get; set; }

        /// <summary>
        /// The security of a new document: "private", "public" or "view".
        /// </summary>
        string DefaultSecurity { get; set; }

        DateTime CreateDate { get; }

        /// <summary>
        /// While true, every attribute set is marked changed.
        /// </summary>
        bool Track_Change { get; set; }

        /// <summary>
        /// Forgets which attributes were changed.
        /// </summary>
        void ResetTrackChanges();

        string checkout_path { get; set; }

        string checkout_location { get; set; }

        DateTime EditDate { get; }

        /// <summary>
        /// The time the document's file was last changed, as the profile records it.
        /// </summary>
        DateTime FileModifyDate { get; set; }

        bool HasAttachment { get; }

        bool IsHiPaa { get; }

        string content_type { get; set; }

        /// <summary>
        /// The checksum of the local file when its profile was written.
        /// </summary>
        string Hash { get; set; }

        /// <summary>
        /// True when the document carries its own weldaVo link.
        /// </summary>
        bool HasweldaVoLink { get; }

        /// <summary>
        /// Takes over the other document's weldaVo link (and its server) when it has one.
        /// </summary>
        void InheritiMangeLink(IWDocument other);

        WSAccessRights EffectiveRights { get; }

        /// <summary>
        /// The users and groups with access to the document, or null when not known.
        /// </summary>
        IWACLs documentSecurity { get; set; }

        /// <summary>
        /// Named values the server sent beside the profile.
        /// </summary>
        IWAdditionalProperties AdditionalProperties { get; }

        /// <summary>
        /// The attributes the server reported as required but missing.
        /// </summary>
        WSProfileAttributeID[] RequiredFields { get; set; }

        bool IsMostRecentActivity { get; set; }

        int NativeTypeIndex { get; set; }

        string NativeType { get; set; }

        /// <summary>
        /// The operations the server allows on the document, by lower-case name.
        /// </summary>
        IWOptionKeys Operations { get; set; }

        /// <summary>
        /// True when the attribute was set while changes were tracked.
        /// </summary>
        bool IsAttributeValueChanged(WSProfileAttributeID attributeId);

        /// <summary>
        /// The user who has the document checked out, or empty.
        /// </summary>
        string in_use_by { get; set; }

        /// <summary>
        /// The size of the document's file in bytes.
        /// </summary>
        long Size { get; set; }

        /// <summary>
        /// True when the document is checked out by the user logged in to its server.
        /// </summary>
        bool IsDocumentCheckedOutByMe { get; }

        /// <summary>
        /// True when the document is checked out to this machine.
        /// </summary>
        bool IsCheckedout2CurrentLocation { get; }

        /// <summary>
        /// True when the document is checked out by the user to this machine.
        /// </summary>
        bool IsDocumentCheckedOutByMeAtThisDevice { get; }

        /// <summary>
        /// True when the user may carry out the operation on the document: the user's rights
        /// (every operation changes the document and needs write access, when the rights are
        /// known) and, unless rightsOnly, a checkout held by nobody else.
        /// </summary>
        bool IsOperationAllowed(IWEnumFileOperation operation, bool rightsOnly = false);

        /// <summary>
        /// A copy with its own profile.
        /// </summary>
        IWDocument Clone();

        /// <summary>
        /// True for a declared (record) document, which is never overwritten.
        /// </summary>
        bool Is_Declared { get; }

        /// <summary>
        /// True for an archived document.
        /// </summary>
        bool Is_Archived { get; }

        /// <summary>
        /// True for a virtual document kept offline (its virtual id "offline!...").
        /// </summary>
        bool IsOfflineVirtual { get; }

        /// <summary>
        /// Takes the other document's file type (local, or the drive's).
        /// </summary>
        void UpdateEnumFileType(IWDocument other);
    }

    /// <summary>
    /// The operations on a document's file that the user may be allowed. The names of one
    /// operation share its value.
    /// </summary>
    public enum IWEnumFileOperation
    {
        // check out (lock)
        CanCheckout = 1,
        IW_FILE_CHECKOUT = 1,
        iwFileOpCheckOut = 1,
        // check in a changed file
        iwFileOpCheckin = 2,
        kCheckInModify = 2,
        // make a new version
        iwFileOpNewVersion = 3,
        iwFileOpCreateVersion = 3,
        // release the checkout
        iwFileOpUndoCheckout = 4,
        iwOperationUnlock = 4,
    }

    /// <summary>
    /// An email filed as a document.
    /// </summary>
    public interface IWEmail : IWDocument
    {
    }

    /// <summary>
    /// A workspace on the server.
    /// </summary>
    public interface IWWorkspace : IWObject
    {
        string Name { get; set; }

        string Owner { get; set; }

        string Owner_Description { get; set; }

        string Operator { get; set; }

        bool Has_SubFolders { get; set; }

        bool Is_Container_Saved_Search { get; set; }

        bool Is_Content_Saved_Search { get; set; }

        bool Is_External_as_normal { get; set; }

        bool Is_Hidden { get; set; }

        /// <summary>
        /// The time of the last activity in the workspace.
        /// </summary>
        DateTime ActivityDate { get; }
    }

    /// <summary>
    /// A folder on the server.
    /// </summary>
    public interface IWFolder : IWObject
    {
        /// <summary>
        /// The workspace the folder belongs to, or null.
        /// </summary>
        IWWorkspace Workspace { get; }

        /// <summary>
        /// Where the folder sits: wsTab, wsFolder (right under its workspace) or wsSubFolder.
        /// </summary>
        WSTypes ObjectType { get; }

        /// <summary>
        /// The folder as the user sees where it sits: workspace \ folder.
        /// </summary>
        string DisplayPath { get; }
    }

    /// <summary>
    /// A shortcut to a folder, workspace or saved search.
    /// </summary>
    public interface IWFolderShortcut : IWObject
    {
        string Folder_Type { get; set; }

        string Parent_ID { get; set; }

        bool Has_SubFolders { get; set; }

        bool Is_Container_Saved_Search { get; set; }

        bool Is_Content_Saved_Search { get; set; }

        bool Is_External_as_normal { get; set; }

        bool Is_Hidden { get; set; }

        string TargetDatabase { get; set; }

        string TargetFolder_Type { get; set; }

        string TargetID { get; set; }

        string TargetSubType { get; set; }

        WSTypes TargetWStype { get; set; }
    }

    /// <summary>
    /// A shortcut to a workspace.
    /// </summary>
    public interface IWWorkspaceShortcut : IWObject
    {
        string Owner { get; set; }

        string Parent_ID { get; set; }

        bool Has_SubFolders { get; set; }

        bool Is_Container_Saved_Search { get; set; }

        bool Is_Content_Saved_Search { get; set; }

        bool Is_External_as_normal { get; set; }

        bool Is_Hidden { get; set; }
    }

    /// <summary>
    /// A shortcut to a document.
    /// </summary>
    public interface IWDocumentShortcut : IWObject
    {
    }

    /// <summary>
    /// One user's or group's access to an object; the names are those of the server's JSON.
    /// </summary>
    public interface IWACL
    {
        string id { get; set; }

        string name { get; set; }

        /// <summary>
        /// "user" or "group".
        /// </summary>
        string type { get; set; }

        string sid { get; set; }

        WSAccessRights access { get; set; }

        /// <summary>
        /// The access as the server names it: read, read_write, full_access or remove.
        /// </summary>
        string access_level { get; set; }
    }

    /// <summary>
    /// An object's access list, at most one entry an id.
    /// </summary>
    public interface IWACLs : IEnumerable
    {
        int Count { get; }

        void Add(IWACL acl);

        IWACL ItemById(string id);

        void RemoveById(string id);

        void Clear();
    }

    /// <summary>
    /// A named value the server sent beside a profile.
    /// </summary>
    public interface IWAdditionalProperty
    {
        string Name { get; }

        string Value { get; set; }
    }

    /// <summary>
    /// The named values the server sent beside a profile, in their order.
    /// </summary>
    public interface IWAdditionalProperties : IEnumerable
    {
        int Count { get; }

        /// <summary>
        /// Adds the value, or replaces the value of the same name.
        /// </summary>
        void AddItem(string name, string value);

        /// <summary>
        /// The value of that name, or null.
        /// </summary>
        IWAdditionalProperty ItemByName(string name);

        /// <summary>
        /// Removes the value of that name, if there is one.
        /// </summary>
        void RemoveByName(string name);
    }

    /// <summary>
    /// Option values by name.
    /// </summary>
    public interface IWOptionKeys : IEnumerable
    {
        int Count { get; }

        /// <summary>
        /// Adds the value, or replaces the value of the same name.
        /// </summary>
        void Add(string name, string value);
    }

    /// <summary>
    /// A document type of the server and the application extension it stands for.
    /// </summary>
    public interface IWAppType
    {
        string ID { get; }

        string App_Extension { get; }
    }

    /// <summary>
    /// The server's document types.
    /// </summary>
    public interface IWAppTypes : IEnumerable
    {
        int Count { get; }

        /// <summary>
        /// The type for the file extension (with or without its dot, in any case), or null.
        /// </summary>
        IWAppType ItemByApp_Extension(string extension);
    }

    /// <summary>
    /// What the command that put a document on disk wants the next one to know about it; it is
    /// kept beside the document's file.
    /// </summary>
    public interface IWDocumentInteropContext
    {
        /// <summary>
        /// True when the profile was requested for the document.
        /// </summary>
        bool RequestedProfile { get; set; }

        /// <summary>
        /// True when the application is to open the file as this version (read-only), not as the
        /// document's latest.
        /// </summary>
        bool OpenThisVersion { get; set; }

        /// <summary>
        /// True once the application printed the file; the command that asked for the print then
        /// records no print history of its own.
        /// </summary>
        bool PrintedThisVersion { get; set; }
    }
}
