namespace weldaVo.Common.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Written by hand in the style of the StronglyTypedResourceBuilder output; one property per key of LocalizableResources.resx.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalizableResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizableResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("weldaVo.Common.Properties.LocalizableResources", typeof(LocalizableResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use the Up and Down arrow keys to move between items, Rig....
        /// </summary>
        internal static string ADVTREE_ACCESSIBLE_INSTRUCTION {
            get {
                return ResourceManager.GetString("ADVTREE_ACCESSIBLE_INSTRUCTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server status of the document %doc% could not be found..
        /// </summary>
        internal static string CONFLICTREASON_MISSING_ONLINESTATUS {
            get {
                return ResourceManager.GetString("CONFLICTREASON_MISSING_ONLINESTATUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You no longer have access to the original document %doc% ....
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_NOACCESS {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_NOACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is checked out by a non-integ....
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original i....
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_OFFLINE_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_OFFLINE_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original i....
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_OFFLINE_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_OFFLINE_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original i....
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_OFFLINE_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_OFFLINE_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original w....
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_OFFLINE_UPDATE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_OFFLINE_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is checked out by another user..
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is checked out to you on anot....
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is no longer checked out..
        /// </summary>
        internal static string CONFLICTREASON_NEWVERSION_UNLOCK {
            get {
                return ResourceManager.GetString("CONFLICTREASON_NEWVERSION_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You no longer have access to the document %doc% on the se....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_NOACCESS {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_NOACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by a non-integrated app....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it is now chec....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_OFFLINE_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_OFFLINE_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it is now chec....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_OFFLINE_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_OFFLINE_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it is now chec....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_OFFLINE_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_OFFLINE_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it was changed....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_OFFLINE_UPDATE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_OFFLINE_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by another user..
        /// </summary>
        internal static string CONFLICTREASON_SAVE_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out to you on another compu....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is not checked out on this computer..
        /// </summary>
        internal static string CONFLICTREASON_SAVE_STATUS_LOCALUNLOCK {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_STATUS_LOCALUNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by a non-integrated app....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_STATUS_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_STATUS_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by another user..
        /// </summary>
        internal static string CONFLICTREASON_SAVE_STATUS_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_STATUS_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out to you on another compu....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_STATUS_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_STATUS_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% was changed on the server..
        /// </summary>
        internal static string CONFLICTREASON_SAVE_STATUS_UPDATE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_STATUS_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% was changed on the server after you ch....
        /// </summary>
        internal static string CONFLICTREASON_SAVE_UPDATED {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SAVE_UPDATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server is offline..
        /// </summary>
        internal static string CONFLICTREASON_SERVER_OFFLINE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_SERVER_OFFLINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% has local changes that are not on the ....
        /// </summary>
        internal static string CONFLICTREASON_UNLOCK_INTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICTREASON_UNLOCK_INTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The local file of the document %doc% is missing..
        /// </summary>
        internal static string CONFLICTREASON_UNLOCK_INTEGRATED_MISSING {
            get {
                return ResourceManager.GetString("CONFLICTREASON_UNLOCK_INTEGRATED_MISSING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You no longer have access to the document %doc% on the se....
        /// </summary>
        internal static string CONFLICTREASON_UNLOCK_NOACCESS {
            get {
                return ResourceManager.GetString("CONFLICTREASON_UNLOCK_NOACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by another user..
        /// </summary>
        internal static string CONFLICTREASON_UNLOCK_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICTREASON_UNLOCK_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out to you on another compu....
        /// </summary>
        internal static string CONFLICTREASON_UNLOCK_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICTREASON_UNLOCK_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is not checked out..
        /// </summary>
        internal static string CONFLICTREASON_UNLOCK_UNLOCK {
            get {
                return ResourceManager.GetString("CONFLICTREASON_UNLOCK_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You no longer have access to the original document %doc%,....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_NOACCESS {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_NOACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is checked out by a non-integ....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original i....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_OFFLINE_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_OFFLINE_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original i....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_OFFLINE_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_OFFLINE_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original i....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_OFFLINE_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_OFFLINE_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and the original w....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_OFFLINE_UPDATE {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_OFFLINE_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is checked out by another use....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is checked out to you on anot....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original document %doc% is no longer checked out. Sav....
        /// </summary>
        internal static string CONFLICT_NEWVERSION_UNLOCK {
            get {
                return ResourceManager.GetString("CONFLICT_NEWVERSION_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You no longer have access to the document %doc% on the se....
        /// </summary>
        internal static string CONFLICT_SAVE_NOACCESS {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_NOACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by a non-integrated app....
        /// </summary>
        internal static string CONFLICT_SAVE_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it is now chec....
        /// </summary>
        internal static string CONFLICT_SAVE_OFFLINE_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_OFFLINE_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it is now chec....
        /// </summary>
        internal static string CONFLICT_SAVE_OFFLINE_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_OFFLINE_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it is now chec....
        /// </summary>
        internal static string CONFLICT_SAVE_OFFLINE_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_OFFLINE_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You edited the document %doc% offline, and it was changed....
        /// </summary>
        internal static string CONFLICT_SAVE_OFFLINE_UPDATE {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_OFFLINE_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by another user. Save y....
        /// </summary>
        internal static string CONFLICT_SAVE_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out to you on another compu....
        /// </summary>
        internal static string CONFLICT_SAVE_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is not checked out on this computer, s....
        /// </summary>
        internal static string CONFLICT_SAVE_STATUS_LOCALUNLOCK {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_STATUS_LOCALUNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by a non-integrated app....
        /// </summary>
        internal static string CONFLICT_SAVE_STATUS_NONINTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_STATUS_NONINTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by another user, so you....
        /// </summary>
        internal static string CONFLICT_SAVE_STATUS_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_STATUS_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out to you on another compu....
        /// </summary>
        internal static string CONFLICT_SAVE_STATUS_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_STATUS_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% was changed on the server, so your cha....
        /// </summary>
        internal static string CONFLICT_SAVE_STATUS_UPDATE {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_STATUS_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% was changed on the server after you ch....
        /// </summary>
        internal static string CONFLICT_SAVE_UPDATED {
            get {
                return ResourceManager.GetString("CONFLICT_SAVE_UPDATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% has local changes that are not on the ....
        /// </summary>
        internal static string CONFLICT_UNLOCK_INTEGRATED {
            get {
                return ResourceManager.GetString("CONFLICT_UNLOCK_INTEGRATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The local file of the document %doc% is missing. Unlock t....
        /// </summary>
        internal static string CONFLICT_UNLOCK_INTEGRATED_MISSING {
            get {
                return ResourceManager.GetString("CONFLICT_UNLOCK_INTEGRATED_MISSING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You no longer have access to the document %doc% on the se....
        /// </summary>
        internal static string CONFLICT_UNLOCK_NOACCESS {
            get {
                return ResourceManager.GetString("CONFLICT_UNLOCK_NOACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by another user, so you....
        /// </summary>
        internal static string CONFLICT_UNLOCK_OTHERUSER {
            get {
                return ResourceManager.GetString("CONFLICT_UNLOCK_OTHERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out by another user. Unlock....
        /// </summary>
        internal static string CONFLICT_UNLOCK_POWERUSER {
            get {
                return ResourceManager.GetString("CONFLICT_UNLOCK_POWERUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is checked out to you on another compu....
        /// </summary>
        internal static string CONFLICT_UNLOCK_REMOTE {
            get {
                return ResourceManager.GetString("CONFLICT_UNLOCK_REMOTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document %doc% is not checked out, so there is nothin....
        /// </summary>
        internal static string CONFLICT_UNLOCK_UNLOCK {
            get {
                return ResourceManager.GetString("CONFLICT_UNLOCK_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Skip this file and keep the local copy.
        /// </summary>
        internal static string C_CONFLICT_FILE_SKIP {
            get {
                return ResourceManager.GetString("C_CONFLICT_FILE_SKIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Latest Version.
        /// </summary>
        internal static string C_LATEST_FILE {
            get {
                return ResourceManager.GetString("C_LATEST_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected Version.
        /// </summary>
        internal static string C_SELECTED {
            get {
                return ResourceManager.GetString("C_SELECTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server Copy.
        /// </summary>
        internal static string C_SERVER_COPY {
            get {
                return ResourceManager.GetString("C_SERVER_COPY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Changes.
        /// </summary>
        internal static string C_SERVER_LOCAL_CHANGE {
            get {
                return ResourceManager.GetString("C_SERVER_LOCAL_CHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The download was cancelled..
        /// </summary>
        internal static string DOWNLOAD_CANCELLED {
            get {
                return ResourceManager.GetString("DOWNLOAD_CANCELLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Give all the emails one name.
        /// </summary>
        internal static string EMAIL_RENAMING_GROUP {
            get {
                return ResourceManager.GetString("EMAIL_RENAMING_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Give each email its own name.
        /// </summary>
        internal static string EMAIL_RENAMING_INDIVIDUAL {
            get {
                return ResourceManager.GetString("EMAIL_RENAMING_INDIVIDUAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only the first {0} emails can be renamed at once..
        /// </summary>
        internal static string EMAIL_RENAMING_WARNING {
            get {
                return ResourceManager.GetString("EMAIL_RENAMING_WARNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Files (*.{1})|*.{2}.
        /// </summary>
        internal static string EXT_FILE {
            get {
                return ResourceManager.GetString("EXT_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file {0} was not found..
        /// </summary>
        internal static string E_FILE_NOT_FOUND {
            get {
                return ResourceManager.GetString("E_FILE_NOT_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document {0} could not be retrieved from the server..
        /// </summary>
        internal static string E_GET_DOCUMENT {
            get {
                return ResourceManager.GetString("E_GET_DOCUMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login failed..
        /// </summary>
        internal static string E_LOGIN_FAILED {
            get {
                return ResourceManager.GetString("E_LOGIN_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login failed with the login type {0}..
        /// </summary>
        internal static string E_LOGIN_FAILED2 {
            get {
                return ResourceManager.GetString("E_LOGIN_FAILED2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A required context item is missing: {0}.
        /// </summary>
        internal static string E_MISSING_CONTEXTITEMS {
            get {
                return ResourceManager.GetString("E_MISSING_CONTEXTITEMS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The history entry type is missing..
        /// </summary>
        internal static string E_MISSING_HISTORY_TYPE {
            get {
                return ResourceManager.GetString("E_MISSING_HISTORY_TYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The profile of the new document is missing..
        /// </summary>
        internal static string E_MISSING_NEW_PROFILE_INFO {
            get {
                return ResourceManager.GetString("E_MISSING_NEW_PROFILE_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The history entry {1} for document {0} cannot be recorded....
        /// </summary>
        internal static string E_NO_REQUIRED_INFO_4_AUDIT {
            get {
                return ResourceManager.GetString("E_NO_REQUIRED_INFO_4_AUDIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The checked-out file of {0} no longer exists on this comp....
        /// </summary>
        internal static string E_OPS_NOT_EXISTS {
            get {
                return ResourceManager.GetString("E_OPS_NOT_EXISTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file cannot be printed because it is open in another ....
        /// </summary>
        internal static string E_PRINT_FILE_IN_USE {
            get {
                return ResourceManager.GetString("E_PRINT_FILE_IN_USE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document could not be uploaded to the server..
        /// </summary>
        internal static string E_UPLOAD_DOCUMENT {
            get {
                return ResourceManager.GetString("E_UPLOAD_DOCUMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group.
        /// </summary>
        internal static string GROUP {
            get {
                return ResourceManager.GetString("GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string IDS_ACTION_SAVE {
            get {
                return ResourceManager.GetString("IDS_ACTION_SAVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloaded {0} documents..
        /// </summary>
        internal static string IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloaded 1 document..
        /// </summary>
        internal static string IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} documents could not be downloaded..
        /// </summary>
        internal static string IDS_ACTIVITY_DEFAULT_DOWNLOAD_FAILED {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DEFAULT_DOWNLOAD_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 document could not be downloaded..
        /// </summary>
        internal static string IDS_ACTIVITY_DEFAULT_DOWNLOAD_FAILED_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DEFAULT_DOWNLOAD_FAILED_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading {0} documents....
        /// </summary>
        internal static string IDS_ACTIVITY_DEFAULT_DOWNLOAD_REQUEST {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DEFAULT_DOWNLOAD_REQUEST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading 1 document....
        /// </summary>
        internal static string IDS_ACTIVITY_DEFAULT_DOWNLOAD_REQUEST_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DEFAULT_DOWNLOAD_REQUEST_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloaded {0} documents for editing..
        /// </summary>
        internal static string IDS_ACTIVITY_DOWNLOAD_COMPLETE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DOWNLOAD_COMPLETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloaded 1 document for editing..
        /// </summary>
        internal static string IDS_ACTIVITY_DOWNLOAD_COMPLETE_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DOWNLOAD_COMPLETE_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} documents could not be downloaded for editing..
        /// </summary>
        internal static string IDS_ACTIVITY_DOWNLOAD_FAILED {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DOWNLOAD_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 document could not be downloaded for editing..
        /// </summary>
        internal static string IDS_ACTIVITY_DOWNLOAD_FAILED_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DOWNLOAD_FAILED_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading {0} documents for editing....
        /// </summary>
        internal static string IDS_ACTIVITY_DOWNLOAD_REQUEST {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_DOWNLOAD_REQUEST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document has no checkout path..
        /// </summary>
        internal static string IDS_ACTIVITY_ERROR_EMPTYCHECKOUTPATH {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_ERROR_EMPTYCHECKOUTPATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document is not checked out to you on this device..
        /// </summary>
        internal static string IDS_ACTIVITY_ERROR_NOTCHECKOUTBYMEONTHISDEVICE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_ERROR_NOTCHECKOUTBYMEONTHISDEVICE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server is offline..
        /// </summary>
        internal static string IDS_ACTIVITY_ERROR_SERVEROFFLINE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_ERROR_SERVEROFFLINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workspace: {0}.
        /// </summary>
        internal static string IDS_ACTIVITY_MATTERDETAIL {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_MATTERDETAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printed {0} documents..
        /// </summary>
        internal static string IDS_ACTIVITY_PRINT_COMPLETE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_PRINT_COMPLETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printed 1 document..
        /// </summary>
        internal static string IDS_ACTIVITY_PRINT_COMPLETE_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_PRINT_COMPLETE_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} documents could not be printed..
        /// </summary>
        internal static string IDS_ACTIVITY_PRINT_FAILED {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_PRINT_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 document could not be printed..
        /// </summary>
        internal static string IDS_ACTIVITY_PRINT_FAILED_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_PRINT_FAILED_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Synchronized {0} documents..
        /// </summary>
        internal static string IDS_ACTIVITY_SYNC_COMPLETE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_SYNC_COMPLETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Synchronized 1 document..
        /// </summary>
        internal static string IDS_ACTIVITY_SYNC_COMPLETE_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_SYNC_COMPLETE_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} documents could not be synchronized..
        /// </summary>
        internal static string IDS_ACTIVITY_SYNC_FAILED {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_SYNC_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 document could not be synchronized..
        /// </summary>
        internal static string IDS_ACTIVITY_SYNC_FAILED_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_SYNC_FAILED_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlocked 1 document..
        /// </summary>
        internal static string IDS_ACTIVITY_UNLOCK_COMPLETE_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_UNLOCK_COMPLETE_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 document could not be unlocked..
        /// </summary>
        internal static string IDS_ACTIVITY_UNLOCK_FAILED_SINGLE {
            get {
                return ResourceManager.GetString("IDS_ACTIVITY_UNLOCK_FAILED_SINGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attached to an email as a copy..
        /// </summary>
        internal static string IDS_AUDIT_ATTACH_FILE {
            get {
                return ResourceManager.GetString("IDS_AUDIT_ATTACH_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attached to an email as a link and a copy..
        /// </summary>
        internal static string IDS_AUDIT_ATTACH_FILE_AND_LINK {
            get {
                return ResourceManager.GetString("IDS_AUDIT_ATTACH_FILE_AND_LINK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attached to an email as a link..
        /// </summary>
        internal static string IDS_AUDIT_ATTACH_LINK {
            get {
                return ResourceManager.GetString("IDS_AUDIT_ATTACH_LINK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to As New Document.
        /// </summary>
        internal static string IDS_BUTTON_ASNEWDOCUMENT {
            get {
                return ResourceManager.GetString("IDS_BUTTON_ASNEWDOCUMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to As New Version.
        /// </summary>
        internal static string IDS_BUTTON_ASNEWVERSION {
            get {
                return ResourceManager.GetString("IDS_BUTTON_ASNEWVERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string IDS_BUTTON_CANCEL {
            get {
                return ResourceManager.GetString("IDS_BUTTON_CANCEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discard.
        /// </summary>
        internal static string IDS_BUTTON_DISCARD {
            get {
                return ResourceManager.GetString("IDS_BUTTON_DISCARD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        internal static string IDS_BUTTON_OK {
            get {
                return ResourceManager.GetString("IDS_BUTTON_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file cannot be saved because the server {0} is not co....
        /// </summary>
        internal static string IDS_CANNOT_SAVE_OFFLINE {
            get {
                return ResourceManager.GetString("IDS_CANNOT_SAVE_OFFLINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Details to Clipboard.
        /// </summary>
        internal static string IDS_CAPTION_COPY_DETAILS_TO_CLIPBOARD {
            get {
                return ResourceManager.GetString("IDS_CAPTION_COPY_DETAILS_TO_CLIPBOARD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to collapsed.
        /// </summary>
        internal static string IDS_CLOSED {
            get {
                return ResourceManager.GetString("IDS_CLOSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Co-author.
        /// </summary>
        internal static string IDS_COAUTHORING {
            get {
                return ResourceManager.GetString("IDS_COAUTHORING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The page could not be loaded. Refresh to try again..
        /// </summary>
        internal static string IDS_ERROR_BANNER_MESSAGE {
            get {
                return ResourceManager.GetString("IDS_ERROR_BANNER_MESSAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error {0}: {1}.
        /// </summary>
        internal static string IDS_ERROR_CODE {
            get {
                return ResourceManager.GetString("IDS_ERROR_CODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} items.
        /// </summary>
        internal static string IDS_ITEMS_COUNT {
            get {
                return ResourceManager.GetString("IDS_ITEMS_COUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} of {1}.
        /// </summary>
        internal static string IDS_ITEM_POSITION {
            get {
                return ResourceManager.GetString("IDS_ITEM_POSITION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Level {0}.
        /// </summary>
        internal static string IDS_LEVEL {
            get {
                return ResourceManager.GetString("IDS_LEVEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Copy.
        /// </summary>
        internal static string IDS_LOCAL_COPY {
            get {
                return ResourceManager.GetString("IDS_LOCAL_COPY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The security token is missing..
        /// </summary>
        internal static string IDS_MISSING_TOKEN {
            get {
                return ResourceManager.GetString("IDS_MISSING_TOKEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Document.
        /// </summary>
        internal static string IDS_NEWDOC {
            get {
                return ResourceManager.GetString("IDS_NEWDOC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file {0} cannot be saved because it no longer exists..
        /// </summary>
        internal static string IDS_NO_SAVE_NOT_EXIST {
            get {
                return ResourceManager.GetString("IDS_NO_SAVE_NOT_EXIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        internal static string IDS_OPEN {
            get {
                return ResourceManager.GetString("IDS_OPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to expanded.
        /// </summary>
        internal static string IDS_OPENED {
            get {
                return ResourceManager.GetString("IDS_OPENED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Local File.
        /// </summary>
        internal static string IDS_OPEN_LOCAL_FILE {
            get {
                return ResourceManager.GetString("IDS_OPEN_LOCAL_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Portable Documents.
        /// </summary>
        internal static string IDS_PORTABLE_NEWDOCS {
            get {
                return ResourceManager.GetString("IDS_PORTABLE_NEWDOCS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Version (Portable).
        /// </summary>
        internal static string IDS_PORTABLE_NEWVER {
            get {
                return ResourceManager.GetString("IDS_PORTABLE_NEWVER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document Properties.
        /// </summary>
        internal static string IDS_PROPERTIES_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("IDS_PROPERTIES_DIALOG_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read-Only.
        /// </summary>
        internal static string IDS_READONLY {
            get {
                return ResourceManager.GetString("IDS_READONLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh.
        /// </summary>
        internal static string IDS_REFRESH {
            get {
                return ResourceManager.GetString("IDS_REFRESH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email attachment from {0} &lt;{1}&gt;, sent {2}.
        /// </summary>
        internal static string IDS_SAVE_ATTACHMENT_COMMENT {
            get {
                return ResourceManager.GetString("IDS_SAVE_ATTACHMENT_COMMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email attachment from {0}, sent {1}.
        /// </summary>
        internal static string IDS_SAVE_ATTACHMENT_COMMENT2 {
            get {
                return ResourceManager.GetString("IDS_SAVE_ATTACHMENT_COMMENT2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email attachment from {0}.
        /// </summary>
        internal static string IDS_SAVE_ATTACHMENT_COMMENT3 {
            get {
                return ResourceManager.GetString("IDS_SAVE_ATTACHMENT_COMMENT3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saving....
        /// </summary>
        internal static string IDS_SAVING {
            get {
                return ResourceManager.GetString("IDS_SAVING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New version of document {0}, made from version {1}..
        /// </summary>
        internal static string IDS_SMARTDOCUMENT_COMMENT {
            get {
                return ResourceManager.GetString("IDS_SMARTDOCUMENT_COMMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Version.
        /// </summary>
        internal static string IDS_TITLE_NEWVERSION {
            get {
                return ResourceManager.GetString("IDS_TITLE_NEWVERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select File.
        /// </summary>
        internal static string IDS_TITLE_SELECT_FILE {
            get {
                return ResourceManager.GetString("IDS_TITLE_SELECT_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version is of type {0}, while the selected ver....
        /// </summary>
        internal static string IDS_VERSIONTYPE_DIFFERENT {
            get {
                return ResourceManager.GetString("IDS_VERSIONTYPE_DIFFERENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document Versions.
        /// </summary>
        internal static string IDS_VERSION_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("IDS_VERSION_DIALOG_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Individual.
        /// </summary>
        internal static string INDIVIDUAL {
            get {
                return ResourceManager.GetString("INDIVIDUAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is checked out to....
        /// </summary>
        internal static string I_LATEST_CHECKEDOUT_BY_ME_MISSING {
            get {
                return ResourceManager.GetString("I_LATEST_CHECKEDOUT_BY_ME_MISSING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filing task pane.
        /// </summary>
        internal static string labelFilingTaskPane {
            get {
                return ResourceManager.GetString("labelFilingTaskPane", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} emails.
        /// </summary>
        internal static string NUM_EMAILS {
            get {
                return ResourceManager.GetString("NUM_EMAILS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file is too large to attach to the email. Insert it a....
        /// </summary>
        internal static string OL_LARGE_FILE_SIZE_EXCEEDED {
            get {
                return ResourceManager.GetString("OL_LARGE_FILE_SIZE_EXCEEDED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        internal static string OP_OPEN {
            get {
                return ResourceManager.GetString("OP_OPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select.
        /// </summary>
        internal static string OP_SELECT {
            get {
                return ResourceManager.GetString("OP_SELECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The attachments are too large for the email. Send links i....
        /// </summary>
        internal static string Outlook_Attachment_Size_Waring {
            get {
                return ResourceManager.GetString("Outlook_Attachment_Size_Waring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} and its latest version, version {1}, are checked out ....
        /// </summary>
        internal static string Q_ALL_CHECKEDOUT_BY_OTHERS {
            get {
                return ResourceManager.GetString("Q_ALL_CHECKEDOUT_BY_OTHERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose Latest Version to co-author the latest version..
        /// </summary>
        internal static string Q_CHOOSE_OPEN_LATEST_COAUTHORED {
            get {
                return ResourceManager.GetString("Q_CHOOSE_OPEN_LATEST_COAUTHORED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose Latest Version to open a read-only copy of the lat....
        /// </summary>
        internal static string Q_CHOOSE_OPEN_LATEST_RO {
            get {
                return ResourceManager.GetString("Q_CHOOSE_OPEN_LATEST_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose Selected Version to open version {0}..
        /// </summary>
        internal static string Q_CHOOSE_OPEN_PREVIOUS {
            get {
                return ResourceManager.GetString("Q_CHOOSE_OPEN_PREVIOUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose Selected Version to open a read-only copy of versi....
        /// </summary>
        internal static string Q_CHOOSE_OPEN_PREVIOUS_RO {
            get {
                return ResourceManager.GetString("Q_CHOOSE_OPEN_PREVIOUS_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose Latest Version to use a read-only copy of the late....
        /// </summary>
        internal static string Q_CHOOSE_OP_LATEST_RO {
            get {
                return ResourceManager.GetString("Q_CHOOSE_OP_LATEST_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose Selected Version to use a read-only copy of versio....
        /// </summary>
        internal static string Q_CHOOSE_OP_PREVIOUS_RO {
            get {
                return ResourceManager.GetString("Q_CHOOSE_OP_PREVIOUS_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is checked out by....
        /// </summary>
        internal static string Q_LATEST_CHECKEDOUT_BY_OTHERS {
            get {
                return ResourceManager.GetString("Q_LATEST_CHECKEDOUT_BY_OTHERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is being co-autho....
        /// </summary>
        internal static string Q_LATEST_COAUTHORED_BY_OTHERS {
            get {
                return ResourceManager.GetString("Q_LATEST_COAUTHORED_BY_OTHERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out to you at {1}. Open it protected, with....
        /// </summary>
        internal static string Q_OPEN_CHECKEDOUT_BY_ME_PROTECTED {
            get {
                return ResourceManager.GetString("Q_OPEN_CHECKEDOUT_BY_ME_PROTECTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out to you at {1}. Open a read-only copy?.
        /// </summary>
        internal static string Q_OPEN_CHECKEDOUT_BY_ME_RO {
            get {
                return ResourceManager.GetString("Q_OPEN_CHECKEDOUT_BY_ME_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is being co-authored by {1} at {2}.\nCo-author it wit....
        /// </summary>
        internal static string Q_OPEN_CHECKEDOUT_COAUTHORED {
            get {
                return ResourceManager.GetString("Q_OPEN_CHECKEDOUT_COAUTHORED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out by {1} at {2}. Open a read-only copy?.
        /// </summary>
        internal static string Q_OPEN_CHECKEDOUT_RO {
            get {
                return ResourceManager.GetString("Q_OPEN_CHECKEDOUT_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is a .{1} file, which this application cannot open. O....
        /// </summary>
        internal static string Q_OPEN_CMD_IN_NATIVE_APP {
            get {
                return ResourceManager.GetString("Q_OPEN_CMD_IN_NATIVE_APP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is a .{2} file. O....
        /// </summary>
        internal static string Q_OPEN_CMD_LATESTVERSION_PDF {
            get {
                return ResourceManager.GetString("Q_OPEN_CMD_LATESTVERSION_PDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download the file under a different name.
        /// </summary>
        internal static string Q_OPEN_EXIST_DIFF_NAME {
            get {
                return ResourceManager.GetString("Q_OPEN_EXIST_DIFF_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A file named {0} already exists in the download folder..
        /// </summary>
        internal static string Q_OPEN_EXIST_DISPLAY {
            get {
                return ResourceManager.GetString("Q_OPEN_EXIST_DISPLAY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace the local file with the copy from the server.
        /// </summary>
        internal static string Q_OPEN_EXIST_REPLACE {
            get {
                return ResourceManager.GetString("Q_OPEN_EXIST_REPLACE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to What do you want to do?.
        /// </summary>
        internal static string Q_OPEN_EXIST_TODO {
            get {
                return ResourceManager.GetString("Q_OPEN_EXIST_TODO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is checked out to....
        /// </summary>
        internal static string Q_OPEN_LATEST_CHECKEDOUT_BY_ME {
            get {
                return ResourceManager.GetString("Q_OPEN_LATEST_CHECKEDOUT_BY_ME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is a .{2} file ch....
        /// </summary>
        internal static string Q_OPEN_LATEST_PDF_CHECKEDOUT_BY_ME {
            get {
                return ResourceManager.GetString("Q_OPEN_LATEST_PDF_CHECKEDOUT_BY_ME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The local copy of {0} has changes, and you are opening an....
        /// </summary>
        internal static string Q_OPEN_PREVIOUS_VER_MODIFIED {
            get {
                return ResourceManager.GetString("Q_OPEN_PREVIOUS_VER_MODIFIED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} and its latest version, version {1}, are checked out ....
        /// </summary>
        internal static string Q_OP_ALL_CHECKEDOUT_BY_OTHERS {
            get {
                return ResourceManager.GetString("Q_OP_ALL_CHECKEDOUT_BY_OTHERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out to you at {1}, not on this computer ({....
        /// </summary>
        internal static string Q_OP_CHECKEDOUT_BY_ME {
            get {
                return ResourceManager.GetString("Q_OP_CHECKEDOUT_BY_ME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out by {1} at {2}. Continue with a read-on....
        /// </summary>
        internal static string Q_OP_CHECKEDOUT_BY_OTHERS {
            get {
                return ResourceManager.GetString("Q_OP_CHECKEDOUT_BY_OTHERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is not the latest version. {1} the latest version, ve....
        /// </summary>
        internal static string Q_OP_CMD_LATESTVERSION {
            get {
                return ResourceManager.GetString("Q_OP_CMD_LATESTVERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is a .{2} file. U....
        /// </summary>
        internal static string Q_OP_CMD_LATESTVERSION_PDF {
            get {
                return ResourceManager.GetString("Q_OP_CMD_LATESTVERSION_PDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is a .{2} file, s....
        /// </summary>
        internal static string Q_OP_CMD_SELECTEDVERSION_PDF {
            get {
                return ResourceManager.GetString("Q_OP_CMD_SELECTEDVERSION_PDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is checked out to....
        /// </summary>
        internal static string Q_OP_DL_LATEST_CHECKEDOUT_BY_ME {
            get {
                return ResourceManager.GetString("Q_OP_DL_LATEST_CHECKEDOUT_BY_ME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is checked out to....
        /// </summary>
        internal static string Q_OP_DL_LATEST_CHECKEDOUT_BY_ME_DIRTY {
            get {
                return ResourceManager.GetString("Q_OP_DL_LATEST_CHECKEDOUT_BY_ME_DIRTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version of {0}, version {1}, is checked out to....
        /// </summary>
        internal static string Q_OP_LATEST_CHECKEDOUT_BY_ME {
            get {
                return ResourceManager.GetString("Q_OP_LATEST_CHECKEDOUT_BY_ME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rename.
        /// </summary>
        internal static string RENAME {
            get {
                return ResourceManager.GetString("RENAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rename and File.
        /// </summary>
        internal static string RENAMEANDFILE {
            get {
                return ResourceManager.GetString("RENAMEANDFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You do not have permission to save to the folder {0}..
        /// </summary>
        internal static string SaveToReadOnlyFolder {
            get {
                return ResourceManager.GetString("SaveToReadOnlyFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert as Copy.
        /// </summary>
        internal static string S_INSERT_AS_COPY {
            get {
                return ResourceManager.GetString("S_INSERT_AS_COPY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert as Link.
        /// </summary>
        internal static string S_INSERT_AS_LINK {
            get {
                return ResourceManager.GetString("S_INSERT_AS_LINK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert as Link and Copy.
        /// </summary>
        internal static string S_INSERT_AS_LINK_AND_COPY {
            get {
                return ResourceManager.GetString("S_INSERT_AS_LINK_AND_COPY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send Copy.
        /// </summary>
        internal static string S_SENDCOPYCMD_LABEL {
            get {
                return ResourceManager.GetString("S_SENDCOPYCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send a copy by email.
        /// </summary>
        internal static string S_SENDCOPYCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_SENDCOPYCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attach copies of the selected documents to a new email..
        /// </summary>
        internal static string S_SENDCOPYCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_SENDCOPYCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse weldaVo.
        /// </summary>
        internal static string S_WBROWSECMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WBROWSECMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse.
        /// </summary>
        internal static string S_WBROWSECMD_LABEL {
            get {
                return ResourceManager.GetString("S_WBROWSECMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse....
        /// </summary>
        internal static string S_WBROWSECMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WBROWSECMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse weldaVo.
        /// </summary>
        internal static string S_WBROWSECMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WBROWSECMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse weldaVo.\nSelect documents, folders or workspaces..
        /// </summary>
        internal static string S_WBROWSECMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WBROWSECMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect to weldaVo.
        /// </summary>
        internal static string S_WCONNECTCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WCONNECTCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add a history entry to the document.
        /// </summary>
        internal static string S_WDOCAUDITCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WDOCAUDITCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import documents into weldaVo.
        /// </summary>
        internal static string S_WDOCIMPORTCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WDOCIMPORTCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import.
        /// </summary>
        internal static string S_WDOCIMPORTCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WDOCIMPORTCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import....
        /// </summary>
        internal static string S_WDOCIMPORTCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WDOCIMPORTCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import documents.
        /// </summary>
        internal static string S_WDOCIMPORTCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WDOCIMPORTCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import documents into weldaVo.\nChoose the files and wher....
        /// </summary>
        internal static string S_WDOCIMPORTCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WDOCIMPORTCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download documents from weldaVo.
        /// </summary>
        internal static string S_WDOWNLOADCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WDOWNLOADCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download.
        /// </summary>
        internal static string S_WDOWNLOADCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WDOWNLOADCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download....
        /// </summary>
        internal static string S_WDOWNLOADCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WDOWNLOADCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download the selected documents.
        /// </summary>
        internal static string S_WDOWNLOADCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WDOWNLOADCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get the list of available weldaVo servers..
        /// </summary>
        internal static string S_WGETSERVERSCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WGETSERVERSCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert weldaVo documents into the email.
        /// </summary>
        internal static string S_WINSERTDOCUMENTCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WINSERTDOCUMENTCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Document.
        /// </summary>
        internal static string S_WINSERTDOCUMENTCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WINSERTDOCUMENTCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Document....
        /// </summary>
        internal static string S_WINSERTDOCUMENTCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WINSERTDOCUMENTCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert a weldaVo document.
        /// </summary>
        internal static string S_WINSERTDOCUMENTCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WINSERTDOCUMENTCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert weldaVo documents into the email.\nAdd them as cop....
        /// </summary>
        internal static string S_WINSERTDOCUMENTCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WINSERTDOCUMENTCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save the document as a new version.
        /// </summary>
        internal static string S_WNEWVERSIONCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WNEWVERSIONCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Version.
        /// </summary>
        internal static string S_WNEWVERSIONCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WNEWVERSIONCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Version....
        /// </summary>
        internal static string S_WNEWVERSIONCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WNEWVERSIONCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save as a new version.
        /// </summary>
        internal static string S_WNEWVERSIONCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WNEWVERSIONCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save the document as a new version of a weldaVo document..
        /// </summary>
        internal static string S_WNEWVERSIONCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WNEWVERSIONCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open a document from weldaVo.
        /// </summary>
        internal static string S_WOPENCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WOPENCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        internal static string S_WOPENCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WOPENCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open....
        /// </summary>
        internal static string S_WOPENCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WOPENCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open from weldaVo.
        /// </summary>
        internal static string S_WOPENCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WOPENCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open a document from weldaVo..
        /// </summary>
        internal static string S_WOPENCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WOPENCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save email attachments as new versions.
        /// </summary>
        internal static string S_WSAVEATTACMENTSASVERSIONCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WSAVEATTACMENTSASVERSIONCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Attachments as Version.
        /// </summary>
        internal static string S_WSAVEATTACMENTSASVERSIONCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WSAVEATTACMENTSASVERSIONCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Attachments as Version....
        /// </summary>
        internal static string S_WSAVEATTACMENTSASVERSIONCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WSAVEATTACMENTSASVERSIONCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save attachments as new versions.
        /// </summary>
        internal static string S_WSAVEATTACMENTSASVERSIONCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WSAVEATTACMENTSASVERSIONCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save the email's attachments as new versions of weldaVo d....
        /// </summary>
        internal static string S_WSAVEATTACMENTSASVERSIONCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WSAVEATTACMENTSASVERSIONCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string S_WSAVECMD_LABEL {
            get {
                return ResourceManager.GetString("S_WSAVECMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save to weldaVo....
        /// </summary>
        internal static string S_WSAVECMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WSAVECMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save to weldaVo.
        /// </summary>
        internal static string S_WSAVECMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WSAVECMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save the file to weldaVo.\nChoose where to file it and fi....
        /// </summary>
        internal static string S_WSAVECMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WSAVECMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select email attachments.
        /// </summary>
        internal static string S_WSELECTATTACHMENTSCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WSELECTATTACHMENTSCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Attachments.
        /// </summary>
        internal static string S_WSELECTATTACHMENTSCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WSELECTATTACHMENTSCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Attachments....
        /// </summary>
        internal static string S_WSELECTATTACHMENTSCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WSELECTATTACHMENTSCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select attachments.
        /// </summary>
        internal static string S_WSELECTATTACHMENTSCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WSELECTATTACHMENTSCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select attachments of the email.\nOnly the selected attac....
        /// </summary>
        internal static string S_WSELECTATTACHMENTSCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WSELECTATTACHMENTSCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect to a weldaVo server.
        /// </summary>
        internal static string S_WSNAPCONNECTCMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WSNAPCONNECTCMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect.
        /// </summary>
        internal static string S_WSNAPCONNECTCMD_LABEL {
            get {
                return ResourceManager.GetString("S_WSNAPCONNECTCMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect....
        /// </summary>
        internal static string S_WSNAPCONNECTCMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WSNAPCONNECTCMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect to weldaVo.
        /// </summary>
        internal static string S_WSNAPCONNECTCMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WSNAPCONNECTCMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log in to a weldaVo server..
        /// </summary>
        internal static string S_WSNAPCONNECTCMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WSNAPCONNECTCMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the view.
        /// </summary>
        internal static string S_WVIEWCHANGECMD_DESCRIPTION {
            get {
                return ResourceManager.GetString("S_WVIEWCHANGECMD_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change View.
        /// </summary>
        internal static string S_WVIEWCHANGECMD_LABEL {
            get {
                return ResourceManager.GetString("S_WVIEWCHANGECMD_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change View.
        /// </summary>
        internal static string S_WVIEWCHANGECMD_MENUTEXT {
            get {
                return ResourceManager.GetString("S_WVIEWCHANGECMD_MENUTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the view.
        /// </summary>
        internal static string S_WVIEWCHANGECMD_SCREENTIP {
            get {
                return ResourceManager.GetString("S_WVIEWCHANGECMD_SCREENTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change how the weldaVo pane shows its items.\nThe view is....
        /// </summary>
        internal static string S_WVIEWCHANGECMD_SUPERTIP {
            get {
                return ResourceManager.GetString("S_WVIEWCHANGECMD_SUPERTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to weldaVo Work.
        /// </summary>
        internal static string weldaVoLabel {
            get {
                return ResourceManager.GetString("weldaVoLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out to you at {1}, but its local file is m....
        /// </summary>
        internal static string W_CHECKEDOUT_BY_ME_MISSING {
            get {
                return ResourceManager.GetString("W_CHECKEDOUT_BY_ME_MISSING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out to you at {1}, but its local file is r....
        /// </summary>
        internal static string W_CHECKEDOUT_BY_ME_READONLY {
            get {
                return ResourceManager.GetString("W_CHECKEDOUT_BY_ME_READONLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server did not accept the request..
        /// </summary>
        internal static string W_DOC_400 {
            get {
                return ResourceManager.GetString("W_DOC_400", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document was not found on the server..
        /// </summary>
        internal static string W_DOC_404 {
            get {
                return ResourceManager.GetString("W_DOC_404", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document was changed on the server by someone else..
        /// </summary>
        internal static string W_DOC_409 {
            get {
                return ResourceManager.GetString("W_DOC_409", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server ran into an internal error..
        /// </summary>
        internal static string W_DOC_500 {
            get {
                return ResourceManager.GetString("W_DOC_500", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server could not be reached..
        /// </summary>
        internal static string W_DOC_502 {
            get {
                return ResourceManager.GetString("W_DOC_502", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out by another user. Download a read-only ....
        /// </summary>
        internal static string W_DOWNLOAD_CHECKEDOUT_AS_RO {
            get {
                return ResourceManager.GetString("W_DOWNLOAD_CHECKEDOUT_AS_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out at {2}, and its checked-out file is {1....
        /// </summary>
        internal static string W_DOWNLOAD_CHECKEDOUT_FILE {
            get {
                return ResourceManager.GetString("W_DOWNLOAD_CHECKEDOUT_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The local copy of {0} has changes, and a newer version is....
        /// </summary>
        internal static string W_LOCAL_MODIFIED_SERVER_NEWER {
            get {
                return ResourceManager.GetString("W_LOCAL_MODIFIED_SERVER_NEWER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} could not be found on the server..
        /// </summary>
        internal static string W_MISSING_ONLINE_FILE {
            get {
                return ResourceManager.GetString("W_MISSING_ONLINE_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out, so no new version of it can be made now..
        /// </summary>
        internal static string W_NEWVERSION_CHECKEDOUT {
            get {
                return ResourceManager.GetString("W_NEWVERSION_CHECKEDOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is no e-mail, so it cannot be answered or forwarded..
        /// </summary>
        internal static string W_NOT_EMAIL {
            get {
                return ResourceManager.GetString("W_NOT_EMAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The original cannot be replaced.\nChoose Yes to save your....
        /// </summary>
        internal static string W_NO_SAVE_REPLACE_ORI {
            get {
                return ResourceManager.GetString("W_NO_SAVE_REPLACE_ORI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} cannot be replaced, and you may not make new versions....
        /// </summary>
        internal static string W_NO_SAVE_REPLACE_ORI_2 {
            get {
                return ResourceManager.GetString("W_NO_SAVE_REPLACE_ORI_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only the latest version can be edited. Open the latest ve....
        /// </summary>
        internal static string W_ONLY_LATEST {
            get {
                return ResourceManager.GetString("W_ONLY_LATEST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are not allowed to do this operation..
        /// </summary>
        internal static string W_OPERATION_NOT_ALLOWED {
            get {
                return ResourceManager.GetString("W_OPERATION_NOT_ALLOWED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out to you and its local copy has changes.....
        /// </summary>
        internal static string W_OP_CHECKEDOUT_FILE {
            get {
                return ResourceManager.GetString("W_OP_CHECKEDOUT_FILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out. Continue with a read-only copy?.
        /// </summary>
        internal static string W_OP_DOWNLOAD_CHECKEDOUT_AS_RO {
            get {
                return ResourceManager.GetString("W_OP_DOWNLOAD_CHECKEDOUT_AS_RO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is not the latest version; the latest is version {1}.....
        /// </summary>
        internal static string W_REPLACE_OLDER_VERSION {
            get {
                return ResourceManager.GetString("W_REPLACE_OLDER_VERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is checked out by {1} at {2}, so your changes can onl....
        /// </summary>
        internal static string W_SAVE_ONLINE_LOCKED {
            get {
                return ResourceManager.GetString("W_SAVE_ONLINE_LOCKED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server copy of {0} was changed after you opened it.\n....
        /// </summary>
        internal static string W_SAVE_SERVER_NEWER_CONTENT {
            get {
                return ResourceManager.GetString("W_SAVE_SERVER_NEWER_CONTENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A newer version of {0}, version {1}, is on the server. Yo....
        /// </summary>
        internal static string W_SAVE_SERVER_NEWER_VER {
            get {
                return ResourceManager.GetString("W_SAVE_SERVER_NEWER_VER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A newer version of {0}, version {1}, is on the server and....
        /// </summary>
        internal static string W_SAVE_SERVER_NEWER_VER_CHECKEDOUT {
            get {
                return ResourceManager.GetString("W_SAVE_SERVER_NEWER_VER_CHECKEDOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The latest version on the server is version {0}, but you ....
        /// </summary>
        internal static string W_SAVE_TO_OLDER_VERSION {
            get {
                return ResourceManager.GetString("W_SAVE_TO_OLDER_VERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have read-only access to this document, so your chang....
        /// </summary>
        internal static string W_SAVE_TO_READONLY {
            get {
                return ResourceManager.GetString("W_SAVE_TO_READONLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select.
        /// </summary>
        internal static string W_SELECT {
            get {
                return ResourceManager.GetString("W_SELECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected version {0} is checked out by {1} at {2}..
        /// </summary>
        internal static string W_SEL_VERSION_LOCKED {
            get {
                return ResourceManager.GetString("W_SEL_VERSION_LOCKED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is in use by another application. Close it and try ag....
        /// </summary>
        internal static string W_UNABLE_OP_FILE_IN_USE {
            get {
                return ResourceManager.GetString("W_UNABLE_OP_FILE_IN_USE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to weldaVo Work.
        /// </summary>
        internal static string _WELDAVO_NORMAL {
            get {
                return ResourceManager.GetString("_WELDAVO_NORMAL", resourceCulture);
            }
        }
    }
}
