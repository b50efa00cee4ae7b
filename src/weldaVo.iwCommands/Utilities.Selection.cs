using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Selection and connection helpers.
    /// </summary>
    public partial class Utilities
    {
        /// <summary>
        /// Connects the command to the server (the preferred server when none is given) unless it
        /// is connected already; 0 when connected, -1 otherwise.
        /// </summary>
        internal static long HandleSnapConnect(IWCommand wCmd, ref IWWeldaVoServer server)
        {
            Log.TraceEnter();
            if (server == null || !server.Connected)
            {
                WServerMgr.Instance.SnapConnect(null, ref server, wCmd?.ContextItems);
            }
            long result = server != null && server.Connected ? 0L : -1L;
            Log.TraceExit(result.ToString());
            return result;
        }

        /// <summary>
        /// The objects the user selected: the context item of that name when the caller handed it
        /// in (a selection string becomes the object it names, of the selection type when it has
        /// one). Otherwise, when the command's UI
        /// is visible (and the context items carry no weldaVo.UnitTest), the form of the form type
        /// asks: the save forms are joined (ShowSaveForm); the other forms are not, as no command in
        /// the build asks for them. Null when nothing is given and no form may ask.
        /// </summary>
        internal object GetSelectedObjects(ref IWCommand wCmd, string contextName, bool allowMultiple,
            IWEnumFormType formType, IWEnumObjectSelectionType objectSelType, ref object additionalInfo, ref IWEnumCallbackStatusType statusType)
        {
            Log.TraceEnter(contextName);
            object selected = wCmd?.ContextItems?.ObjectByName(contextName);
            if (selected is string text)
            {
                selected = GetWObjectFromString(text, objectSelType) ?? WObject.FromID(text);
            }
            if (selected == null && wCmd != null && wCmd.IsUIVisible && wCmd.ContextItems?.ObjectByName("weldaVo.UnitTest") == null)
            {
                if (formType != IWEnumFormType.iwEnumFormTypeSave && formType != IWEnumFormType.iwEnumFormTypeSaveAs)
                {
                    throw new NotSupportedException(string.Format("the selection form {0} is not joined yet", formType));
                }
                selected = ShowSaveForm(wCmd, contextName, ref statusType);
            }
            Log.TraceExit();
            return selected;
        }

        /// <summary>
        /// The save form of the command's server (else the preferred one), with the actions of
        /// weldaVo.CommandList and the local file's name and profile (weldaVo.Save.FileName,
        /// weldaVo.PreImport.DocProf). Its answer goes to the context items: the destination it
        /// picked under contextName (and returned), the profile as weldaVo.Save.NewProfile, the
        /// action as weldaVo.SelectedCommand, the name and type filter. statusType is iwCancel
        /// when the user cancelled.
        /// </summary>
        private static object ShowSaveForm(IWCommand wCmd, string contextName, ref IWEnumCallbackStatusType statusType)
        {
            IWContextItems items = wCmd.ContextItems;
            IWWeldaVoServer server = (wCmd as IWRequestServer)?.weldaVoServer ?? WServerMgr.Instance.PreferredServer;
            var properties = new WSaveFormProperties
            {
                Caption = items.ObjectByName("weldaVo.Browse.Caption") as string ?? Common.Properties.LocalizableResources.S_WSAVECMD_LABEL,
                Actions = items.ObjectByName("weldaVo.CommandList") as System.Collections.ArrayList,
                SelectionType = IWEnumSelectionType.Single,
                SaveFileName = items.ObjectByName("weldaVo.Save.FileName") as string,
                LocalFileName = (wCmd as IWImportFile)?.FileFullName ?? items.ObjectByName("weldaVo.Local.FileFullName") as string,
                PreSaveDocProfile = items.ObjectByName("weldaVo.PreImport.DocProf") as IWDocument,
                UIMode = true,
            };
            IWFormReturnResults results = iwForms.WSaveFormBuilder.ShowForm(server, properties, items.ObjectByName("weldaVo.ParentWindow"));
            if (results == null || results.SelectedActionID == -1)
            {
                statusType = IWEnumCallbackStatusType.iwCancel;
                return null;
            }
            object destination = (object)results.SelectedWObjects ?? results.ParentObject;
            items.Add(contextName, destination);
            items.Add("weldaVo.Save.NewProfile", results.OutputParamsAsJson);
            items.Add("weldaVo.SelectedCommand", results.SelectedActionID);
            items.Add("weldaVo.Save.FileName", results.SavedFileName);
            items.Add("weldaVo.Browse.TypesIndex", results.SelectedFilterIndex);
            return destination;
        }

        /// <summary>
        /// Get the IWObject by trying to find the object type match the selection type
        /// </summary>
        /// <param name="WObj">The object should be got by the funciton</param>
        /// <param name="objectType">The type of IWObject to be returned, IWEnumObjectSeletionType value where if object is document then Document object, if object contains both document and folder then document type returned, if only one workspace or folder is selected then it return one of the type, if none is selected then it returns null</param>
        /// <returns>Oject of IWObject by matching criteria, null if selected folder/workspace object does not match selection type</returns>
        internal static IWObject GetWObjectByMatchingType(IWObject wObj, IWEnumObjectSelectionType objectType)
        {
            Log.TraceEnter();
            // A null object or an unknown selection type is returned unchanged, with no matching
            // done.
            if (wObj == null || objectType == IWEnumObjectSelectionType.iwUnknownType)
            {
                Log.TraceExit("status: IWEnumCallbackStatusType.iwUnknownType");
                return wObj;
            }
            IWObject nObj = null;
            switch (objectType)
            {
                case IWEnumObjectSelectionType.iwLocationType:
                    if (wObj is IWWorkspace)
                    {
                        nObj = (IWWorkspace)wObj;
                    }
                    else if (wObj is IWFolder)
                    {
                        // When a location is requested, a folder maps to its workspace. Any other
                        // object type gives null.
                        nObj = ((IWFolder)wObj).Workspace;
                    }
                    break;
                case IWEnumObjectSelectionType.iwDocumentType:
                    IWDocument wDoc = wObj as IWDocument;
                    if (wDoc != null)
                    {
                        nObj = (IWDocument)wDoc;
                    }
                    break;
                case IWEnumObjectSelectionType.iwFolderType:
                    if (wObj is IWFolder)
                    {
                        nObj = (IWFolder)wObj;
                    }
                    break;
                case IWEnumObjectSelectionType.iwEmailType:
                    IWEmail wEmail = wObj as IWEmail;
                    if (wEmail != null)
                    {
                        nObj = (IWEmail)wEmail;
                    }
                    break;
            }
            Log.TraceExit();
            return nObj;
        }

        /// <summary>
        /// Builds an object from a selection string. A string with "." after its first character is
        /// read as a document ID. Otherwise a text before "!" names the database, and a folder or
        /// workspace with that ID is created. The result is null for other selection types, for an
        /// empty string, or when no database prefix is found.
        /// </summary>
        internal static IWObject GetWObjectFromString(object objSels, IWEnumObjectSelectionType objectSelType)
        {
            IWObject retObj = null;
            string strObjSels = objSels as string;
            if (!String.IsNullOrEmpty(strObjSels))
            {
                if (strObjSels.IndexOf(".") > 0)
                {
                    retObj = WDocumentManager.GetPartialDocumentInfoFromID(strObjSels);
                }
                else
                {
                    string database = String.Empty;
                    int idxOfDataBase = strObjSels.IndexOf("!");
                    if (idxOfDataBase > 0)
                    {
                        database = strObjSels.Substring(0, idxOfDataBase);
                    }
                    if (!String.IsNullOrEmpty(database))
                    {
                        if (objectSelType == IWEnumObjectSelectionType.iwFolderType)
                        {
                            retObj = new WFolder { Database = database, ID = strObjSels };
                        }
                        else if (objectSelType == IWEnumObjectSelectionType.iwLocationType)
                        {
                            retObj = new WWorkspace { Database = database, ID = strObjSels };
                        }
                    }
                }
            }
            return retObj;
        }
    }
}
