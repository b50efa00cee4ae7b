using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The kind of a server object, as its "wstype" names it; an object starts out unknown.
    /// </summary>
    public enum WSTypes
    {
        ImWSUnknown = 0,
        // a document
        ImWSDOCUMENT = 1,
        IWSTypeDocument = 1,
        WSDOCUMENT = 1,
        WSDocument = 1,
        wsDocument = 1,
        // an email filed as a document
        ImWSEMAIL = 2,
        ImWSDocShortcut = 3,
        ImWSFolder = 4,
        ImWSFolderShortcut = 5,
        // a saved search shown as a folder
        ImWSSavedSearch = 6,
        ImWSWorkspace = 7,
        ImWSWorkspaceShortcut = 8,
        iwFile = 9,
        weldaVo_IsDocumentObject = 10,
        wsFolder = 11,
        wsSubFolder = 12,
        wsTab = 13,
        wsType_PROJECT = 14,
    }

    /// <summary>
    /// The access a user or group has to an object; the numbers are those the server sends.
    /// </summary>
    public enum WSAccessRights
    {
        ImAccessNone = 0,
        ImAccessRead = 1,
        ImAccessRead_Write = 2,
        ImAccessFull = 3,
    }

    /// <summary>
    /// How many objects a command lets the user select; a command starts out with none.
    /// </summary>
    public enum IWEnumSelectionType
    {
        // no selection
        NONE = 0,
        IW_NO_SELECTION = 0,
        // one object
        SINGLE = 1,
        Single = 1,
        iwSingleSelection = 1,
        IW_SELTYPE_SINGLE = 1,
        WeldaVo_Single = 1,
        iwSelOneObject = 1,
        // several objects
        MULTIPLE = 2,
        Multiple = 2,
        iwSelection_MULTIPLE = 2,
        iwMultipleDocumentsSelection = 2,
        iwManyFiles = 2,
        FileCopyMulti = 2,
        iwSelectObject = 3,
        iwSelectDocuments = 4,
        iwObjectAware = 5,
        iwSelectionRadioButton = 6,
        imSELECTION_TYPE_FILE = 7,
    }

    /// <summary>
    /// The kinds of object a selection accepts. The values are flags that may be combined; the
    /// "ANY" kinds cover an item and its shortcut.
    /// </summary>
    [Flags]
    public enum IWEnumObjectSelectionType
    {
        // any kind, no filtering
        None = 0,
        iwTypeUnknown = 0,
        iwUnknownType = 0,
        iwEnumSelectionUnknown = 0,
        // documents and document shortcuts
        Document = 0x03,
        IW_OBJECT_SELECTION_DOCUMENT = 0x03,
        iwDocumentType = 0x03,
        iwSelectDocument = 0x03,
        iwTypeDocument = 0x03,
        iwSelection_DOCUMENT_ANY = 0x03,
        IW_SEL_DOCUMENT_ALL = 0x03,
        // emails
        MailMessage = 0x04,
        iwEmailType = 0x04,
        iwTypeEmail = 0x04,
        iwSelection_EMAIL = 0x04,
        // folders and folder shortcuts
        Folder = 0x18,
        IW_OBJ_TYPE_FOLDER = 0x18,
        iwFolderType = 0x18,
        iwTypeFolder = 0x18,
        iwSelection_FOLDER_ANY = 0x18,
        // workspaces
        Workspace = 0x20,
        iwLocationType = 0x20,
        iwTypeWorkspace = 0x20,
        iwSelection_WORKSPACE = 0x20,
        // tabs
        Tab = 0x40,
        iwSelection_TAB = 0x40,
        iwNRTDocument = 0x80,
        iwSelection_RESERVED = 0x100,
    }

    /// <summary>
    /// The dialogs the commands show.
    /// </summary>
    public enum IWEnumFormType
    {
        FileOpen = 0,
        FileSave = 1,
        iwEnumFormTypeSave = 1,
        iwEnumFormTypeSaveAs = 2,
        Browse = 3,
        IW_FORM_WORKSPACESEARCH = 4,
        iwFormOneOrManyDocuments = 5,
        iwNewVersionForm = 6,
        WeldaVo_NewVersionForm = 6,
        iwOpenNewVersionForm = 7,
        iwUnitySelectForm = 8,
    }

    /// <summary>
    /// How a document is named in captions and messages.
    /// </summary>
    public enum IWEnumCaptionFormatType
    {
        iwCaptionFormatTypeDisplay,
        numPLUSname,
        FormatTypeID,
        IW_ECFT_NO_PATH_OR_CLIENT,
        WSDM_CAPTION_NORMALIZED,
        IWCaptionFormat_OutlookSendByLink_Subject,
        iwCaptionDescriptionEditVersion,
        iwCaptionFormatFooter,
        iwWebDownloadDmsId,
        iwWebDownLoadDmsIdVer,
        iwWebDownloadWorkspaceTitle,
    }

    /// <summary>
    /// What a virtual (not yet uploaded) document stands for.
    /// </summary>
    public enum IWEnumVirtualDocumentType
    {
        iwVirtualDocument,
        ImVirtualDocumentTemplate,
        iwNetDocVirtualDocument,
        iwWrapperDocument,
        kVirtualDocSaveAsNewVersion,
    }
}
