using System;
using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A command that lists server objects without a dialog: what to list and how much of it.
    /// </summary>
    public interface IWRequestObjects
    {
        /// <summary>
        /// The document types (such as WORDX) the list is narrowed to; empty for all.
        /// </summary>
        ArrayList BrowseFilterTypes { set; }

        IWEnumBrowseObjectType BrowseObjectType { set; }

        /// <summary>
        /// Which recent documents count (opened, saved, checked out...).
        /// </summary>
        WSRecentDocumentTypes DocumentFileterTypes { set; }

        /// <summary>
        /// The page size.
        /// </summary>
        int NumberOfItems { set; }

        /// <summary>
        /// How many days back a recent list reaches; 0 for no limit.
        /// </summary>
        int NumberOfDays { set; }

        /// <summary>
        /// How many items of the list to skip.
        /// </summary>
        int Offset { set; }

        /// <summary>
        /// What the last Execute listed, or null when it failed.
        /// </summary>
        IWObjects ReturnedObjects { get; }
    }

    /// <summary>
    /// What a headless browse lists; the number is the one the context item
    /// weldaVo.Browse.ObjectType carries.
    /// </summary>
    public enum IWEnumBrowseObjectType
    {
        IW_BROWSE_NONE = 0,
        IW_BROWSE_RECENT_OPENED_DOCUMENTS = 1,
        IW_BROWSE_RECENT_CHECKEDOUT_DOCUMENTS = 2,
        IW_BROWSE_RECENT_WORKSPACES = 3,
        IW_BROWSE_RECENT_FOLDERS = 4,
        // the profile and state of one document
        IW_BROWSE_DOCUMENT_INFO = 5,
        IW_EBOT_DOC = 5,
        IWDocument = 5,
        iwBrowseObjectTypeDocuments = 5,
        iwObjectTypeDocument = 5,
        // the profile alone
        IW_BROWSE_ONLY_DOC_PROFILE = 6,
        IW_EBOT_PROFILE = 6,
        IW_BROWSE_MY_MATTERS = 7,
        IW_BROWSE_MY_FAVORITES = 8,
    }

    /// <summary>
    /// The activities that make a document recent; the values are flags that may be combined.
    /// </summary>
    [Flags]
    public enum WSRecentDocumentTypes
    {
        // only the latest version of each document
        IW_RECENTDOCUMENT_LATEST = 0x01,
        IW_RECENTDOCUMENT_OPENED = 0x02,
        IW_RECENTDOCUMENT_SAVED = 0x04,
        IW_RECENTDOCUMENT_CHECKEDOUT = 0x08,
        IW_RECENTDOCUMENT_CHECKEDIN = 0x10,
    }
}
