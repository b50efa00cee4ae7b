/*
 * Builds the "virtual" document that describes a new version of an existing document, by showing a
 * new-version form and reading back what the user chose. GetVirtualVersionObjectWithUI takes the
 * original document and options from the command's context items and connects to that document's
 * server. It then prefills the form with type filters, a comment, the extension and type, and a
 * starting profile, and shows it unless a unit-test flag is set. It turns the form's result into
 * an IWDocument, either from the returned JSON or through PickAndCreateVersionVirtualDocument, and
 * copies identity, workspace, version, checkout and date values from the original onto it.
 * Cancellation is reported through the ref status, the command's execute status and Fire_OnCancel.
 */
using weldaVo.IWInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Linq;
using weldaVo.Utilities;
using System.Diagnostics;
using weldaVo.iwFilePicker;
using Com.weldaVo.iwCommandUtilities;
using static System.Net.Mime.MediaTypeNames;
using weldaVo.Common.Properties;
using System.IO.Compression;
using weldaVo.iwObjects;
using static weldaVo.IWInterfaces.IWContextItems;
using System.Web;
using iwForms;

namespace weldaVo.iwCommands
{
    public partial class Utilities
    {
        /// <summary>
        /// Returns null for a null command, an empty file name, an unsupported form type, a missing
        /// original document, no connection on the regular form, cancellation, or empty form
        /// output. Otherwise it returns a new document object; the original stays in the context
        /// but its comment, extension and type may have been changed.
        /// </summary>
        internal static IWDocument GetVirtualVersionObjectWithUI(ref IWCommand wCommand, IWEnumFormType enumFormType, string localFileName, ref IWEnumCallbackStatusType statusType)
        {
            Log.TraceEnter();

            // This check runs before statusType is assigned, so on this path the caller's status
            // value is left as it was passed in.
            if (wCommand == null || string.IsNullOrEmpty(localFileName))
            {
                return null;
            }
            IWDocument virtualDocument = null;
            // The selected command is removed before any of the early returns below, so it is gone
            // even when the method returns null.
            wCommand.ContextItems?.RemoveByName("weldaVo.SelectedCommand");
            // The early returns for a wrong form type or a missing original keep this Yes status,
            // so a caller cannot treat a null result alone as a cancel.
            statusType = IWEnumCallbackStatusType.iwCallbackYes;
            if (enumFormType != IWEnumFormType.iwNewVersionForm && enumFormType != IWEnumFormType.iwOpenNewVersionForm)
            {
                Log.TraceExit();
                return virtualDocument;
            }
            // The caller must have placed the document being versioned in the context under this
            // name; without it no form is shown.
            IWDocument originalWDoc = wCommand.ContextItems?.ObjectByName("weldaVo.OriginalDocument") as IWDocument;
            if (originalWDoc == null)
            {
                Log.TraceExit();
                return virtualDocument;
            }
            //when modified,file is always virtual version Type,Edit mid menu will select None version Type 
            originalWDoc.Track_Change = true;
            Log.Debug(String.Format("originalWDoc is {0}, localFileName = {1}", originalWDoc != null ? originalWDoc.ID : "error: missing", localFileName));
            IfiwNewVersionForm newVersionForm = null;
            // The result may be null or in local mode; the regular form needs a live connection,
            // while the portable open variant can continue without one.
            weldaVo.IWInterfaces.IWWeldaVoServer wIManServer = WServerMgr.Instance.Connect2DocServer(originalWDoc, wCommand?.ContextItems);

            // Connected: display the NewVersionForm (normal logic)
            // Not Connect, Local OutlookFormRegionMode: display the NewVersionForm (modified logic)
            if (wIManServer == null || wIManServer.IsConnected == IWEnumConnectionMode.iwLocalMode)
            {
                // A regular new-version form with no connection ends here as a failed command with
                // status Cancel, before any form is created.
                if (enumFormType != IWEnumFormType.iwOpenNewVersionForm) // no connection, raw return
                {
                    statusType = IWEnumCallbackStatusType.iwCancel;
                    wCommand.CommandExecuteStatus = IWCommandExecuteStatus.iwExec_failed;
                    Log.TraceExit("return : null, reason : no connection.");
                    return(null);
                }
            }
            try
            {
                // When there is no server object, this branch is reached only for the open
                // variant, because the regular form has already returned above.
                if (wIManServer != null)
                {
                    // Carries the server's REST URL, token, login user and customer so the form
                    // can talk to the same server as the command.
                    IWFormServer formServer = new WFormServer
                    {
                        Url = wIManServer.RestHostUrl,
                        Token = wIManServer.Token?.ToString(),
                        LoginUserId = wIManServer.LoginUserID,
                        CustomerId = wIManServer.CustomerID
                    };
                    newVersionForm = iwNewVersionForm.CreateInstanceWithServer(wIManServer.RestHostUrl, wIManServer.Token, formServer);
                }
                else
                {
                    newVersionForm = iwNewVersionForm.CreateInstance("", "");
                }
                // The regular form identifies the document by its server ID, while the open
                // variant identifies it by its local file path.
                if (enumFormType == IWEnumFormType.iwNewVersionForm)
                {
                    newVersionForm.DocID = originalWDoc.ID;
                }
                else
                {
                    newVersionForm.DocID = originalWDoc.FilePath;
                }

                // Providing Document Types for DMS server based on Workspace AppliedDOCType
                if (wCommand.ContextItems?.ObjectByName("weldaVo.Browse.SaveFilterTypes") != null) // Empty List meaning no document type should be shown
                {
                    // Even an empty list is passed on, because an empty filter means the form
                    // shows no document type.
                    newVersionForm.DocumentTypeFilters = ListHelper.ConvertStringListToArrayList(wCommand.ContextItems?.ObjectByName("weldaVo.Browse.SaveFilterTypes"));
                    Log.Debug(String.Format("ContextItemNames.g_BrowseSaveFilterTypes count: {0}", newVersionForm.DocumentTypeFilters.Count));
                }
                if (wCommand.ContextItems?.ObjectByName("weldaVo.Browse.TypesIndex") != null)
                {
                    // Convert.ChangeType throws if the stored value cannot become an int; the
                    // finally block still disposes the form in that case.
                    newVersionForm.SelectedType = (int)Convert.ChangeType(wCommand.ContextItems?.ObjectByName("weldaVo.Browse.TypesIndex"), typeof(int));
                    Log.Debug(String.Format("ContextItemNames.g_BrowseSelectedTypesIndex : {0}", newVersionForm.SelectedType));
                }
                if (enumFormType == IWEnumFormType.iwOpenNewVersionForm)
                {
                    newVersionForm.LocalMode = true;
                }

                // With a connected server and at least one registered server, the title gets the
                // server's display name in brackets, e.g. title "New Version" and server "Main"
                // give "New Version [Main]".
                if(enumFormType == IWEnumFormType.iwNewVersionForm) {
                    (newVersionForm as IfbaseWebForm).FormText = LocalizableResources.IDS_TITLE_NEWVERSION;
                    if (wIManServer != null && WServerMgr.Instance.AllServers.Count > 0)
                    {
                        (newVersionForm as IfbaseWebForm).FormText = string.Format("{0} [{1}]", (newVersionForm as IfbaseWebForm).FormText, wIManServer.Display_name);
                    }
                }
                else
                {
                    (newVersionForm as IfbaseWebForm).FormText = LocalizableResources.IDS_PORTABLE_NEWVER;
                }

                {
                    // Prefill description(comment) with email subject
                    // Case 1. Start from end email with attachments.
                    string strDescription = String.Empty;
                    // An explicit comment in the context takes priority; outlookCommentMode stays
                    // -1 when the email option is absent, and 0 enables a comment built from the
                    // sender.
                    object comment = wCommand.ContextItems?.ObjectByName("weldaVo.NewVersion.Comment");
                    int outlookCommentMode = -1;
                    if (wCommand.ContextItems?.ObjectByName("weldaVo.Email.AttachmentCopyPreviousComment") is Object attachCopyOpt)
                    {
                        attachCopyOpt.ToInteger(out outlookCommentMode);
                    }
                    if (comment == null
                        && outlookCommentMode == 0
                        )
                    {
                        // If both sender name and address are empty, comment stays null and the
                        // option-driven handling of Case 2 applies instead.
                        string senderName = wCommand.ContextItems?.ObjectByName("weldaVo.Email.SenderName") as string;
                        string senderEmailAddress = wCommand.ContextItems?.ObjectByName("weldaVo.Email.SenderEmailAddress") as string;
                        if (!String.IsNullOrEmpty(senderName) || !String.IsNullOrEmpty(senderEmailAddress))
                        {
                            var sendDateObj = wCommand.ContextItems?.ObjectByName("weldaVo.Email.SentDate");
                            // DateTime.MinValue is used only when no sent date exists, and in that
                            // case the date is never formatted below.
                            DateTime sendDate = (sendDateObj != null) ? (DateTime)Convert.ChangeType(sendDateObj, typeof(DateTime)) : DateTime.MinValue;
                            // With an address and a date the full text is used; with only a date,
                            // name and date; with no date, only the name, so the address is
                            // dropped even if present.
                            if (!String.IsNullOrEmpty(senderEmailAddress) && sendDateObj != null)
                            {
                                strDescription = String.Format(CultureInfo.CurrentCulture, LocalizableResources.IDS_SAVE_ATTACHMENT_COMMENT, senderName, senderEmailAddress, sendDate.ToLocalTime());
                            }
                            else if (sendDateObj != null)
                            {
                                strDescription = String.Format(CultureInfo.CurrentCulture, LocalizableResources.IDS_SAVE_ATTACHMENT_COMMENT2, senderName, sendDate.ToLocalTime());
                            }
                            else
                            {
                                strDescription = String.Format(LocalizableResources.IDS_SAVE_ATTACHMENT_COMMENT3, senderName);
                            }
                            comment = strDescription;
                        }
                    }
                    else if (comment != null)
                    {
                        // A context comment is used as its string form, which may be empty.
                        strDescription = comment.ToString();
                        if (String.IsNullOrEmpty(strDescription))
                        {
                            strDescription = String.Empty;
                        }
                    }
                    // Whenever a comment exists, whether explicit or built from the sender, it is
                    // written to the original's comment attribute, even if empty.
                    if (comment != null)
                    {
                        if (originalWDoc != null)
                        {
                            originalWDoc.SetAttributeByID(WSProfileAttributeID.iwattr_comment, strDescription);
                        }
                    }
                    // Case 2. Copy comment from original version, or there are no custom title in ctx.
                    else if(!WOptionsManager.GetOptionValueAsBoolean(wCommand.Options, "common", "iwCopyCommentsFromPreviousVersion", true))
                    { 
                        // When copying from the previous version is switched off (it defaults to
                        // on) and no email mode other than 0 is set, the comment is blanked. The
                        // starting profile is built from originalWDoc below, so the form would
                        // otherwise start with the previous version's comment.
                        if(outlookCommentMode == -1 || outlookCommentMode == 0)
                        {
                            if (originalWDoc != null)
                            {
                                originalWDoc.SetAttributeByID(WSProfileAttributeID.iwattr_comment, "");
                            }
                        }
                    }
                }

                // file extension - al-8.5.4
                var extension = FileUtil.GetExtension(localFileName).TrimStart('.').ToLowerInvariant(); // extension can be emptry (e.g. no extension in the file or folder logic from WorkOfficeCore will set empty value if item == IWContentItem.Folder)
                // The comparison ignores case, and an empty extension leaves the original's. For
                // example, local "report.PDF" gives "pdf"; if the original's extension is "docx",
                // DocExtension becomes "pdf" and Type becomes the mapped app type ID, or null if
                // no mapping matches.
                if (String.Compare(extension, originalWDoc.DocExtension, StringComparison.OrdinalIgnoreCase) != 0 && !String.IsNullOrEmpty(extension))
                {
                    // On the local path without a server no type mapping is available, so the
                    // type is cleared whenever the extension differs.
                    IWAppType wAppType = wIManServer?.TypesMapping?.ItemByApp_Extension(extension);
                    originalWDoc.DocExtension = extension;
                    originalWDoc.Type = wAppType?.ID;
                }

                // since 9.8: directly pass new doc name for server to generate new version name
                SetDescriptionByAttachmentName(wCommand, originalWDoc);

                // pass the selected or default profile fields and filter email-typed fields - del 9.8 P2
                newVersionForm.StartingProfile = Com.weldaVo.iwCommandUtilities.WDocProfileManager.GetStartingProfile4NewVersion(wIManServer, originalWDoc, wCommand?.Options);
                Log.Debug(String.Format("startingProfile: {0}", newVersionForm.StartingProfile));

                // Clears the change tracking that was switched on before the edits above, after
                // they have been captured in the starting profile.
                originalWDoc.ResetTrackChanges();

                // The form is shown only when the unit-test item is absent or equals "false" in
                // any casing. Otherwise the form's result properties are read without a dialog.
                if (wCommand.ContextItems.ObjectByName("weldaVo.UnitTest") == null || string.Compare(wCommand.ContextItems.ObjectByName("weldaVo.UnitTest")?.ToString(), "false", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (new EnableThemingInScope(true))
                    {
                        newVersionForm.ShowForm();
                    }
                }
                // FormSelectedAction -1 means the user cancelled. Output that is empty or just
                // "{}" is treated the same way below.
                statusType = (newVersionForm.FormSelectedAction == -1) ? IWEnumCallbackStatusType.iwCancel : IWEnumCallbackStatusType.iwCallbackYes;
                if (statusType == IWEnumCallbackStatusType.iwCancel || String.IsNullOrEmpty(newVersionForm.OutputParamsAsJSON) || newVersionForm.OutputParamsAsJSON == "{}")
                {
                    wCommand.CommandExecuteStatus = IWCommandExecuteStatus.iwExec_canceled;
                    wCommand.Fire_OnCancel();
                    Log.TraceExit("statusType: IWEnumCallbackStatusType.iwCancel");
                    return null;
                }

                // Action 1 creates the version through a separate pick-and-save step instead of
                // the form's JSON. In local mode or without a server, this step counts as a
                // cancel.
                if (newVersionForm.FormSelectedAction == 1)
                {
                    bool isCancel = false;
                    if (wIManServer == null || wIManServer.IsConnected == IWEnumConnectionMode.iwLocalMode)
                    {
                        isCancel = true;
                    }
                    else
                    {
                        // The file name comes from the context, or else from the original
                        // document's FilePath. Both are read here before the removals below drop
                        // those entries.
                        string localFileFullName = wCommand.ContextItems
                            .ObjectByName("weldaVo.Local.FileFullName") as string;
                        if (String.IsNullOrEmpty(localFileFullName))
                        {
                            IWDocument originalDoc = wCommand.ContextItems.ObjectByName("weldaVo.OriginalDocument") as IWDocument;
                            if (originalDoc != null)
                                localFileFullName = originalDoc.FilePath;
                        }
                        // These entries are removed from the shared context before the save
                        // command is built, so the picker step does not start with the original
                        // document's selection.
                        wCommand.ContextItems.RemoveByName("weldaVo.OriginalDocument");
                        wCommand.ContextItems.RemoveByName("weldaVo.Open.SelectedDocuments");
                        wCommand.ContextItems
                            .RemoveByName("weldaVo.Local.FileFullName");
                        wCommand.ContextItems.RemoveByName("weldaVo.Open.SelectedDocuments");
                        wCommand.ContextItems
                            .RemoveByName("weldaVo.MailedDcoumentProperties");
                        wCommand.ContextItems.RemoveByName("weldaVo.IgnoreDocumentConflict");
                        // The new save command shares this same ContextItems collection. The
                        // isCancel it reports replaces the default set above.
                        virtualDocument =
                            PickAndCreateVersionVirtualDocument(
                                new WFileSaveCmd
                                {
                                    ContextItems = wCommand.ContextItems
                                },
                                localFileFullName, out isCancel);
                    }
                    // A cancel from local mode or from the picker is reported exactly like a
                    // cancelled form.
                    if (isCancel)
                    {
                        statusType = IWEnumCallbackStatusType.iwCancel;
                        wCommand.CommandExecuteStatus = IWCommandExecuteStatus.iwExec_canceled;
                        wCommand.Fire_OnCancel();
                        Log.TraceExit("statusType: IWEnumCallbackStatusType.iwCancel");
                        return null;
                    }
                }
                else
                {
                    Log.Debug("outputParamsAsJSON: " + newVersionForm.OutputParamsAsJSON);
                    // Any other action builds the document from the form's JSON output with the
                    // original's server name and the local file. Type is cleared so it comes from
                    // the new data rather than the original file.
                    virtualDocument = new WDocument(newVersionForm.OutputParamsAsJSON,
                        originalWDoc.ServerName, localFileName) {Type = "" /*reset original file type*/};
                }

                // Since IW10: Do not consider folders separately
                if (virtualDocument == null)
                {
                    // Reached only when the picker returns nothing without cancelling. The status
                    // then stays Yes although the result is null.
                    return null;
                }
                // Since 9.8: customisable versioning support
                // use Original Workspace ID as Workspace ID if create new version
                if (String.IsNullOrEmpty(virtualDocument.workspace_id))
                {
                    // A new version without its own workspace falls back to the original's
                    // workspace ID.
                    virtualDocument.workspace_id = originalWDoc.Workspace?.ID;
                }
                // server do not return workspace name?
                if (String.Compare(virtualDocument.workspace_id, originalWDoc.Workspace?.ID, StringComparison.OrdinalIgnoreCase) == 0 &&
                    String.IsNullOrEmpty(virtualDocument.workspace_name))
                {
                    // The name is filled only when the workspace IDs match ignoring case, so a
                    // different workspace never gets the original's name.
                    virtualDocument.workspace_name = originalWDoc.Workspace?.Name;
                }

                // OOForm, fetch values from filtered context
                if (enumFormType == IWEnumFormType.iwOpenNewVersionForm && originalWDoc != null)
                {
                    // The open variant keeps the original's ID, number and workspace ID,
                    // overriding the fallback above. DefaultSecurity is taken from the original
                    // only when the result has none.
                    virtualDocument.ID = originalWDoc.ID;
                    virtualDocument.DocNum = originalWDoc.DocNum;
                    virtualDocument.workspace_id = originalWDoc.workspace_id;
                    if (String.IsNullOrEmpty(virtualDocument.DefaultSecurity))
                    {
                        virtualDocument.DefaultSecurity = originalWDoc.DefaultSecurity;
                    }
                }

                // copy version number
                if (originalWDoc != null && virtualDocument.VersionNumber == 0)
                {
                    // A version number of 0 is treated as not set and replaced with the
                    // original's.
                    virtualDocument.VersionNumber = originalWDoc.VersionNumber;
                    
                }

                // Makae sure Description not end with extension.
                string ext = FileUtil.GetExtension(virtualDocument.Description);
                // For example, Description "Budget.xlsx" with DocExtension "xlsx" gives ext
                // ".xlsx", the uppercase forms match, and the Description becomes "Budget".
                // "Budget.v2" is left unchanged.
                if (!String.IsNullOrEmpty(ext) && (ext.ToUpper() == "." + virtualDocument.DocExtension.ToUpper()))
                {
                    virtualDocument.Description = FileUtil.GetFileNameWithoutExtension(virtualDocument.Description, ext, false);
                }

                //Version dialog -check in and cancel, if change the type to unknow, then open the version dialog the version type is reset to unknow
                if (virtualDocument.IsCheckedOut)
                {
                    // Checkout details come from the original only when the result is checked out.
                    // New_CheckoutPath is copied only when the original has one, so an empty value
                    // never overwrites the result's.
                    virtualDocument.checkout_comments = originalWDoc.checkout_comments;
                    virtualDocument.checkout_due_date = originalWDoc.checkout_due_date;
                    virtualDocument.checkout_date = originalWDoc.checkout_date;
                    virtualDocument.checkout_location = originalWDoc.checkout_location;
                    virtualDocument.checkout_path = originalWDoc.checkout_path;
                    if (!String.IsNullOrEmpty(originalWDoc.New_CheckoutPath))
                    {
                        virtualDocument.New_CheckoutPath = originalWDoc.New_CheckoutPath;
                    }
                }
                // The result carries the original's edit and create dates, not values from the
                // form.
                virtualDocument.SetAttributeByID(WSProfileAttributeID.iwattr_edit_date, originalWDoc.EditDate);
                virtualDocument.SetAttributeByID(WSProfileAttributeID.iwattr_create_date, originalWDoc.CreateDate);
            }
            finally
            {
                // Disposing in finally also covers the early null returns and any exception thrown
                // inside the try block.
                if (newVersionForm != null)
                {
                    newVersionForm.DisposeForm();
                }
            }
            Log.TraceExit();
            return virtualDocument;
        }

        /// <summary>
        /// Calls the five-argument overload with false for its last flag.
        /// </summary>
        public static string GetTranslatedString(IWCommand wCmd, string input, IWObjects seledDocs, bool bSendLatestVersion)
        {
            return GetTranslatedString(wCmd, input, seledDocs, bSendLatestVersion, false);
        }
    }
}
