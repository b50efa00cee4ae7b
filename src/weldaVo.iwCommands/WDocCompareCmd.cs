/*
 * Compares two selected documents in the desktop program associated with the first file's
 * extension. Execute requires exactly two selected objects and lets the inherited file-open flow
 * download them through BaseExecute. It then reads the downloaded documents back from the
 * selected-objects context item and orders them by version when both are versions of one document.
 * Finally it hands them to CompareDocuments, which drives Word or PowerPoint. GetSelectedObjects,
 * BaseExecute, CompareDocuments and GetCustomProperty are virtual, so each step can be overridden.
 * A web exception goes to the shared web-exception handler; any other exception fires
 * ExecuteFailed and can show an error box.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    [ComVisible(true)]
    [ProgId("weldaVo.iwCommands.WDocCompareCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6329C00B-4A28-48D1-8001-CE3DF6C4E3E2")]
    [System.Reflection.DefaultMember("Name")]
    public class WDocCompareCmd : WFileOpenCmd
    {
        public WDocCompareCmd()
        {
            Name = "weldaVo.iwCommands.WDocCompareCmd";
            CommandType = IWCommandType.iwCommandOutOfProc;
            _oUtil = new Utilities();
            _fileUtil = new weldaVo.Utilities.FileUtil();
            SelectionType = IWEnumSelectionType.iwObjectAware;      // here it will be preselected compare two doc
            AcceptedContextItems = new ArrayList();
            ReturnedContextItems = new ArrayList();
            this.FileOperation = IWEnumAttemptFileOperation.iwUnkown;   // To make sure Base Class method does not mess with our context items
        }

        public override long Execute()
        {
            Log.TraceEnter();

            // Gives the lookups below and the catch block a collection to query even when the
            // caller passed none.
            if (null == ContextItems)
                ContextItems = new WContextItems();

            try
            {
                object oResult = null;
                CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteActive;
                IWEnumCallbackStatusType enumType = IWEnumCallbackStatusType.iwUnknown;
                // The out parameter fills the inherited _server field as well as returning the
                // selection.
                IWObjects pWObjects = GetSelectedObjects(this, out _server);
                // The count is checked before any download. For example, three selected documents
                // stop here with iwExecuteError.
                if (pWObjects.Count != 2)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteError;
                    Log.Error("selected object count is incorrect (" + pWObjects.Count + "), expect 2");
                    Log.TraceExit("status: IWEnumCallbackStatusType.iwMissingContent");
                    return (long)iwResult.iwError;
                }

                // A true "weldaVo.AlwaysLatestVersion" item switches the base download to edit
                // mode.
                object datalessAdded = ContextItems.ObjectByName("weldaVo.AlwaysLatestVersion");
                // Any value convertible to bool is accepted, such as the string "true". A value
                // that cannot be converted throws and ends in the generic catch.
                if (null != datalessAdded && (bool)Convert.ChangeType(datalessAdded, typeof(bool)))
                    FileOperation = IWEnumAttemptFileOperation.iwEditFile;

                // Runs the inherited Execute, which performs the download. The command status it
                // leaves behind decides which branch follows.
                long lRes = BaseExecute();
                // A non-success result or a cancelling status ends here with ExecuteSucceeded
                // fired, and the base result is returned unchanged.
                if (lRes != (long)iwResult.iwSuccess || this.CommandExecuteStatus == IWCommandExecuteStatus.iwCancelling)
                {
                    Fire_ExecuteSucceeded(ref oResult, ref enumType);
                    Log.TraceExit("return 0 : reason : no connection.");
                    return lRes;
                }

                if (enumType == IWEnumCallbackStatusType.iwCancel || this.CommandExecuteStatus == IWCommandExecuteStatus.iwExecuteCancelled)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteCancelled;
                    Fire_OnCancel();
                    Log.TraceExit("status: IWEnumCallbackStatusType.iwCancel");
                    return (long)IWEnumCallbackStatusType.iwSuccess;
                }
                else
                {
                    // Only a completed status leads to the comparison. Any other status falls
                    // through to the final iwSuccess return without firing an event.
                    if (this.CommandExecuteStatus == IWCommandExecuteStatus.iwExecuteComplete)
                    {
                        // Item order in this collection decides original and revised, unless the
                        // version swap below applies.
                        IWObjects pDocumentsToCompare = ContextItems.ObjectByName(_WELDAVO_SELECTED_WOBJECTS_) as IWObjects;
                        if (pDocumentsToCompare.Count != 2)
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;

                            Log.Error("failed to download documents");
                            Log.TraceExit("status: IWEnumCallbackStatusType.iwFailed");
                            return (long)iwResult.iwError;
                        }

                        // if documents are of the same doc ID, make sure wdocOriginal is lower version than wdocRevised
                        var wdocOriginal = pDocumentsToCompare.Item(0) as IWDocument;
                        // Both files must exist locally, because the comparison opens them by
                        // path.
                        if (null == wdocOriginal || !IWorkFile.Exists(wdocOriginal.FilePath))
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;

                            Log.Error("failed to download original document");
                            Log.TraceExit("status: IWEnumCallbackStatusType.iwFailed");
                            return (long)iwResult.iwError;
                        }
                        var wdocRevised = pDocumentsToCompare.Item(1) as IWDocument;
                        if (null == wdocRevised || !IWorkFile.Exists(wdocRevised.FilePath))
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;

                            Log.Error("failed to download revised document");
                            Log.TraceExit("status: IWEnumCallbackStatusType.iwFailed");
                            return (long)iwResult.iwError;
                        }

                        // Example: with the same database (compared case-insensitively) and the
                        // same DocNum, versions 5 then 3 are swapped so version 3 becomes the
                        // original. Different DocNums keep the selection order.
                        if (0
                            == string.Compare(wdocOriginal.Database, wdocRevised.Database, StringComparison.OrdinalIgnoreCase)
                            && wdocOriginal.DocNum == wdocRevised.DocNum)
                        {
                            if (wdocOriginal.VersionNumber > wdocRevised.VersionNumber)
                            {
                                var tmp = wdocOriginal;
                                wdocOriginal = wdocRevised;
                                wdocRevised = tmp;
                            }
                        }

                        if (!CompareDocuments(wdocOriginal, wdocRevised))
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;
                            Log.TraceExit("status: IWEnumCallbackStatusType.iwFailed");
                            return (long)iwResult.iwError;
                        }
                        Fire_ExecuteSucceeded(ref oResult, ref enumType);
                    }
                }
            }
            catch (WebException wex)
            {
                IWEnumCallbackStatusType enumType = IWEnumCallbackStatusType.iwUnknown;
                // The web-exception helper receives the command itself and does the reporting;
                // this branch sets no status of its own.
                Utilities.CheckWebException(wex, this, ref enumType);
                Log.TraceExit();
                return (long)iwResult.iwError;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.WObject, ex, this.ToString());
                CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;
                IWEnumCallbackStatusType enumType = IWEnumCallbackStatusType.iwUnknown;
                object oResult = null;
                Fire_ExecuteFailed(ex, ref oResult, ref enumType);
                // The error box appears only with a visible UI and no "weldaVo.UnitTest" item in
                // the context items.
                if (IsUIVisible && null == ContextItems.ObjectByName("weldaVo.UnitTest"))
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, this.ToString(), null, true);   // show generic error message
                    }
                }
                Log.TraceExit();
                return (long)iwResult.iwError;
            }
            Log.TraceExit();
            return (long)iwResult.iwSuccess;
        }

        protected override IWObjects GetSelectedObjects(IWCommand wCmd, out IWWeldaVoServer docServer)
        {
            return Utilities.GetSelectedWObjects(wCmd, out docServer);
        }

        /// <summary>
        /// Wraps base.Execute in its own virtual method so the download step can be replaced
        /// without touching Execute.
        /// </summary>
        protected virtual long BaseExecute()
        {
            return base.Execute();
        }

        #region Unit Test
        protected virtual bool CompareDocuments(IWDocument wdocOriginal, IWDocument wdocRevised)
        {
            Log.TraceEnter();
            // A single context requesting that exact version be opened is written into both
            // documents' profiles before any application is started.
            WDocumentInteropContext wdocCtxt = new WDocumentInteropContext { OpenThisVersion = true };   // open it as readonly for comparison
            // update document profile in ADS stream, because WIntegratedApplication may need it
            WDocProfileManager.WriteDocumentInteropContext(wdocOriginal, wdocCtxt);
            WDocProfileManager.WriteDocumentInteropContext(wdocRevised, wdocCtxt);

            // Only the original's extension chooses the program; the revised document's extension
            // is not checked.
            var exeName = weldaVo.Utilities.FileUtil.GetExecFileAssociatedToExtension(Path.GetExtension(wdocOriginal.FilePath));
            if (string.IsNullOrEmpty(exeName))
            {
                Log.TraceExit();
                return false;
            }
            // Lowercasing lets "WINWORD.EXE" and "winword.exe" both match the checks below.
            exeName = exeName.ToLowerInvariant();
            if (exeName.Contains("winword"))
            {
                // If the factory returns null, control drops to the PowerPoint test, which a Word
                // executable cannot pass, so the method returns false.
                var instance = WIntegratedAppFactory.CreateWordApplication(false);     // do not ignore load
                if (instance != null)
                {
                    var res = false;
                    // When CanCompare is false, res stays false, but the instance is still
                    // disposed before returning.
                    if (instance.CanCompare(wdocOriginal.FilePath, wdocRevised.FilePath))
                    {
                        // if custom property specify options, apply it to the word doc compare feature
                        var param = GetCustomProperty("param");
                        if (param != null)
                            instance.ParseCompareOptions(param.ToString());

                        res = instance.Compare(wdocOriginal.FilePath, wdocRevised.FilePath);
                    }
                    (instance as IWOfficeApplication)?.Dispose();   // Common design patter for WIntegratedAppFactory after CreateInstance
                    Log.TraceExit(res.ToString() + " (word)");
                    return res;
                }
            }
            if (exeName.Contains("powerpnt"))
            {
                // Follows the Word branch, but no custom compare options are applied here.
                var instance = WIntegratedAppFactory.CreatePowerPointApplication(false);     // do not ignore load
                if (instance != null)
                {
                    var res = false;
                    if (instance.CanCompare(wdocOriginal.FilePath, wdocRevised.FilePath))
                    {
                        res = instance.Compare(wdocOriginal.FilePath, wdocRevised.FilePath);
                    }
                    (instance as IWOfficeApplication)?.Dispose();   // Common design patter for WIntegratedAppFactory after CreateInstance
                    Log.TraceExit(res.ToString() + " (powerpoint)");
                    return res;
                }
            }

            // Any other associated program yields false, which Execute turns into iwExecuteFailed.
            Log.TraceExit("false");
            return false;
        }

        protected virtual object GetCustomProperty(string propName)
        {
            // Returns null when the property bag is missing or is not an IWContextItems. Otherwise
            // it returns whatever the named lookup gives, which may itself be null.
            object propbag = ContextItems.ObjectByName(_WELDAVO_COMMAND_CUSTOM_PROPERTIES_);
            if (null == propbag)
                return null;

            IWContextItems propCtxt = propbag as IWContextItems;
            if (null == propCtxt)
                return null;

            return propCtxt.ObjectByName(propName);
        }
        #endregion
    }
}
