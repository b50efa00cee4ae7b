/*
 * Writes a document's formatted footer text into its local file. Execute needs the selected
 * document and rejects virtual documents other than the virtual and wrapper types. It finds the
 * file through weldaVo.Local.FileFullName or the document's own FilePath, and builds the footer
 * caption from the command options. The footer/AutoInsert option then decides between
 * auto-inserting the footer and updating an existing one. The return value reports whether either
 * write happened.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using System.Net;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Updates the footer of a document with its formatted file name.
    /// </summary>
    [ComVisible(true)]
    [Guid("E3C4D7C4-48B6-4675-91D9-AE35E8B59BA7")]
    [ProgId("weldaVo.iwCommands.WUpdateFooterCmd")]
    [ClassInterface(ClassInterfaceType.None)]

    [DefaultMember("Name")]
    public class WUpdateFooterCmd : WBaseCommand
    {
        public WUpdateFooterCmd()
        {
            this.Name = "weldaVo.iwCommands.WUpdateFooterCmd";
            this.CommandType = IWCommandType.iwFileSystemCommand;
            // ContextItems starts as null and is supplied later when the command is initialised.
            this.ContextItems = null;
            this.AcceptedContextItems = new ArrayList();
            InitContextItemsHelper();
        }

        public override long Execute()
        {
            Log.TraceEnter();
            long lStatus = -1;
            base.Execute();  //ensure resource is set.
            try
            {
                IWDocument wDoc = this.ContextItems.ObjectByName("weldaVo.SelectedWObject") as IWDocument;
                if (wDoc == null)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdNotExecutable;
                    Log.TraceExit("return -1 : reason : missing context item.");
                    return lStatus;
                }

                object oMessage = null;

                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuting;
                // Non-virtual documents always pass; virtual ones pass only when of the virtual or
                // wrapper document type.
                if (wDoc.IsVirtual)
                {
                    IWEnumVirtualDocumentType enumVirtualDocType = wDoc.VirtualDocumentType;
                    if ((enumVirtualDocType != IWEnumVirtualDocumentType.iwVirtualDocument) &&
                        (enumVirtualDocType != IWEnumVirtualDocumentType.iwWrapperDocument))
                    {
                        this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteFailed;
                        Log.TraceExit("return -1 : reason : not supported document type.");
                        return lStatus;
                    }
                }

                // An explicit local path takes priority over the document's own FilePath.
                string path = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                if (string.IsNullOrEmpty(path))
                {
                    path = wDoc.FilePath; // get local copy if it's checked out
                }

                // Whichever path was chosen must name an existing file; FileExists returns 0 when
                // it does not.
                if (string.IsNullOrWhiteSpace(path) || FileUtil.FileExists(path) == 0)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdNotExecutable;
                    Log.TraceExit(string.Format("return -1 : reason : path does not exist - {0}.", path));
                    return lStatus;
                }

                // The caption is built with the footer format from the document and the current
                // command options.
                string footer = WDocumentManager.GetFormattedFileName(wDoc, Options, IWEnumCaptionFormatType.iwCaptionFormatFooter);
                // The option defaults to "N". ToUpper makes the check case-insensitive, so "y"
                // also selects AutoFooter, while any other value uses UpdateFooter.
                if (WOptionsManager.GetOptionValue(Options, "footer", "AutoInsert", "N").ToUpper() == "Y")
                {
                    // lStatus becomes 0 only when the chosen write returns true.
                    if (WMailDocument.AutoFooter(path, footer) == true)
                    {
                        Log.Info(string.Format("updated weldaVo footer in '{0}' to '{1}'", wDoc.FilePath, footer));
                        lStatus = 0;
                    }
                }
                else
                {
                    if (WMailDocument.UpdateFooter(path, footer) == true)
                    {
                        Log.Info(string.Format("updated weldaVo footer in '{0}' to '{1}'", wDoc.FilePath, footer));
                        lStatus = 0;
                    }
                }

                // The status is set to succeeded and the event fires even when neither write
                // returned true. In that case Execute still returns -1.
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteSucceeded;
                IWEnumCallbackStatusType eStatus = IWEnumCallbackStatusType.iwCallbackContinue;
                Fire_ExecuteSucceeded(ref oMessage, ref eStatus);
            }
            catch (WebException ex)
            {
                // Web failures go to CheckWebException and come back as -1, with no error box.
                CheckWebException(ex);
                Log.TraceExit();
                return -1;
            }
            catch (System.Exception e)
            {
                // Any other exception marks the command failed, publishes it and raises
                // ExecuteFailed before the optional error box.
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteFailed;
                WProdCloudLog.PublishException(ExceptionType.PRODUCT, e, this.ToString());
                object oMessage = null;
                IWEnumCallbackStatusType eStatus = IWEnumCallbackStatusType.iwCallbackContinue;
                Fire_ExecuteFailed(e, ref oMessage, ref eStatus);

                // The error box is suppressed whenever the "weldaVo.UnitTest" context item is
                // present, so tests do not block on UI.
                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(e, this.ToString());
                    }
                }
                lStatus = -1;
            }

            Log.TraceExit();
            return lStatus;
        }

        private void InitContextItemsHelper()
        {
            // Adds this command's accepted item names to the list created in the constructor.
            this.AcceptedContextItems.Add("ApplicationName");
            this.AcceptedContextItems.Add("weldaVo.UnitTest");
            this.AcceptedContextItems.Add("weldaVo.SelectedWObject");
            this.AcceptedContextItems.Add("weldaVo.Local.FileFullName");
        }

    }
}
