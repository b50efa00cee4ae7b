/*
 * Models folder-like server objects (folders, saved searches, workspaces and their shortcuts) as
 * WObject subclasses. Names, databases and dates live in the profile attributes; location facts
 * sit in plain properties. WFolder's JSON constructor reads a picker's location into both, and may
 * switch WSType from its folder default by the "wstype" text. ObjectType, Workspace and
 * DisplayPath are worked out from those properties on every read.
 */
using System;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A folder (or saved search folder) on the server and the workspace it belongs to.
    /// </summary>
    public class WFolder : WObject, IWFolder
    {
        /// <summary>
        /// Set only through the Workspace setter; while it is null, the getter builds a new
        /// workspace on each read.
        /// </summary>
        private IWWorkspace _workspace;

        public WFolder()
        {
            // The default kind; the JSON constructor may replace it.
            WSType = WSTypes.ImWSFolder;
        }

        /// <summary>
        /// The folder (or workspace, or other location) a picker returned as JSON, on the named
        /// server.
        /// </summary>
        public WFolder(string json, string serverName) : this()
        {
            // Keys the JSON lacks read as null. Passed to SetAttributeByID, a null removes that
            // attribute, so a missing name leaves no name.
            JObject location = JObject.Parse(json);
            ID = (string)location["id"];
            SetAttributeByID(WSProfileAttributeID.imProfileDatabase, location["database"]);
            SetAttributeByID(WSProfileAttributeID.imProfileName, location["name"]);
            SetAttributeByID(WSProfileAttributeID.imProfileDescription, location["description"]);
            Folder_Type = (string)location["folder_type"];
            Parent_ID = (string)location["parent_id"];
            Workspace_ID = (string)location["workspace_id"];
            Workspace_Name = (string)location["workspace_name"];
            // Only these two texts change the kind; any other or missing "wstype" keeps
            // ImWSFolder.
            switch ((string)location["wstype"])
            {
                case "workspace":
                    WSType = WSTypes.ImWSWorkspace;
                    break;
                case "document_search_folder":
                    WSType = WSTypes.ImWSSavedSearch;
                    break;
            }
            ServerName = serverName;
        }

        /// <summary>
        /// A tab, a folder right under its workspace, or a folder under another folder.
        /// </summary>
        public WSTypes ObjectType
        {
            get
            {
                // Checked first, so a tab counts as a tab wherever its parent is.
                if (string.Equals(Folder_Type, "tab", StringComparison.OrdinalIgnoreCase))
                    return WSTypes.wsTab;
                // Example: Parent_ID "W-1" with Workspace_ID "w-1" gives wsFolder (case is
                // ignored). Parent_ID "F-7" with the same Workspace_ID gives wsSubFolder.
                if (string.IsNullOrEmpty(Parent_ID) || string.Equals(Parent_ID, Workspace_ID, StringComparison.OrdinalIgnoreCase))
                    return WSTypes.wsFolder;
                return WSTypes.wsSubFolder;
            }
        }

        public WSAccessRights EffectiveRights { get; set; }

        public string Folder_Type { get; set; }

        public string View_Type { get; set; }

        public string Parent_ID { get; set; }

        public bool Has_SubFolders { get; set; }

        public bool Has_Documents { get; set; }

        public bool Is_Container_Saved_Search { get; set; }

        public bool Is_Content_Saved_Search { get; set; }

        public bool Is_External_as_normal { get; set; }

        public bool Is_Hidden { get; set; }

        public string Workspace_ID { get; set; }

        public string Workspace_Name { get; set; }

        /// <summary>
        /// The workspace set on the folder, else one made of Workspace_ID and Workspace_Name.
        /// </summary>
        public IWWorkspace Workspace
        {
            get
            {
                // Returns null when no workspace was set and Workspace_ID is empty.
                if (_workspace != null || string.IsNullOrEmpty(Workspace_ID))
                    return _workspace;
                // The new workspace is not stored, so a change made to it is gone by the next
                // read. Name goes into the workspace's profile, and Database is taken from this
                // folder's profile.
                return new WWorkspace { ID = Workspace_ID, Name = Workspace_Name, Database = Database, ServerName = ServerName };
            }
            set => _workspace = value;
        }

        /// <summary>
        /// "workspace \ folder": the folder's name after its workspace's (its id without a name).
        /// </summary>
        public string DisplayPath
        {
            get
            {
                // Falls back to the id when the profile has no name.
                string name = GetAttributeValueByID(WSProfileAttributeID.imProfileName) as string;
                name = string.IsNullOrEmpty(name) ? ID : name;
                // With no workspace set, this Name is Workspace_Name, through the getter above.
                string workspace = Workspace?.Name;
                // Example: workspace "Matters" and name "Drafts" give "Matters \ Drafts". With no
                // workspace name, only "Drafts" is returned.
                return string.IsNullOrEmpty(workspace) ? name : workspace + " \\ " + name;
            }
        }
    }

    /// <summary>
    /// A shortcut to a folder, workspace or saved search, with the facts of its target.
    /// </summary>
    public class WFolderShortcut : WObject, IWFolderShortcut
    {
        public WFolderShortcut()
        {
            // Fixed kind for every shortcut; the kind of what it points to is TargetWStype.
            WSType = WSTypes.ImWSFolderShortcut;
        }

        public string Folder_Type { get; set; }

        public string View_Type { get; set; }

        public string Parent_ID { get; set; }

        public bool Has_SubFolders { get; set; }

        public bool Is_Container_Saved_Search { get; set; }

        public bool Is_Content_Saved_Search { get; set; }

        public bool Is_External_as_normal { get; set; }

        public bool Is_Hidden { get; set; }

        public string TargetDatabase { get; set; }

        public string TargetFolder_Type { get; set; }

        public string TargetID { get; set; }

        public string TargetSubType { get; set; }

        public WSTypes TargetWStype { get; set; }
    }

    /// <summary>
    /// A workspace on the server.
    /// </summary>
    public class WWorkspace : WObject, IWWorkspace
    {
        public WWorkspace()
        {
            WSType = WSTypes.ImWSWorkspace;
        }

        /// <summary>
        /// Kept in the profile, so setting imProfileName through SetAttributeByID changes this
        /// value too.
        /// </summary>
        public string Name
        {
            get => GetString(WSProfileAttributeID.imProfileName);
            set => SetAttributeByID(WSProfileAttributeID.imProfileName, value);
        }

        public string Owner { get; set; }

        public string Owner_Description { get; set; }

        /// <summary>
        /// Also kept in the profile (imProfileOperator), like Name.
        /// </summary>
        public string Operator
        {
            get => GetString(WSProfileAttributeID.imProfileOperator);
            set => SetAttributeByID(WSProfileAttributeID.imProfileOperator, value);
        }

        public bool Has_SubFolders { get; set; }

        public bool Is_Container_Saved_Search { get; set; }

        public bool Is_Content_Saved_Search { get; set; }

        public bool Is_External_as_normal { get; set; }

        public bool Is_Hidden { get; set; }

        /// <summary>
        /// The profile's activity date, or DateTime.MinValue.
        /// </summary>
        public DateTime ActivityDate
        {
            // Reads imProfileUpdateDate; with no date in the profile it gives DateTime.MinValue.
            get => GetDate(WSProfileAttributeID.imProfileUpdateDate);
            // Setting DateTime.MinValue removes the date from the profile instead of storing it.
            set => SetDate(WSProfileAttributeID.imProfileUpdateDate, value);
        }
    }

    /// <summary>
    /// A shortcut to a workspace, with the facts of its target.
    /// </summary>
    public class WWorkspaceShortcut : WObject, IWWorkspaceShortcut
    {
        public WWorkspaceShortcut()
        {
            // Fixed kind for every workspace shortcut; the target's kind is TargetWStype.
            WSType = WSTypes.ImWSWorkspaceShortcut;
        }

        public string Owner { get; set; }

        public string Parent_ID { get; set; }

        public bool Has_SubFolders { get; set; }

        public bool Is_Container_Saved_Search { get; set; }

        public bool Is_Content_Saved_Search { get; set; }

        public bool Is_External_as_normal { get; set; }

        public bool Is_Hidden { get; set; }

        public string TargetDatabase { get; set; }

        public string TargetID { get; set; }

        public string TargetSubType { get; set; }

        public WSTypes TargetWStype { get; set; }
    }
}
