/*
 * Sends documents as attached file copies instead of links, reusing WSendLinkCmd's flow and
 * overriding its hooks for both the Outlook and the MAPI path. Each selected item becomes a
 * WMailDocument. Its mail file is downloaded if missing, stripped of its stored profile and
 * prepared for the login user, and only files that then exist are attached. No template or body is
 * set, and a subject is filled only for a single selection. On the Outlook path, each attached
 * file is also queued with the agent for a background purge.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Outlook=Microsoft.Office.Interop.Outlook;

using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using Com.weldaVo.iwCommandUtilities;


namespace weldaVo.iwCommands
{
    /// <summary>
    /// Exposed to COM under a fixed GUID and ProgId with no generated class interface.
    /// </summary>
    [ComVisible( true )]
    [Guid( "E900DBFE-F8BE-4F53-A221-4A8596AE904D" )]
    [ClassInterface( ClassInterfaceType.None ), ProgId( "weldaVo.iwCommands.WSendCopyCmd" )]
    [DefaultMemberAttribute( "Name" )]
    public class WSendCopyCmd : WSendLinkCmd
    {
        public WSendCopyCmd()
            : base()
        {
            Name = "weldaVo.iwCommands.WSendCopyCmd";
            CommandType = IWCommandType.OnDemand;
            Description = Common.Properties.LocalizableResources.S_SENDCOPYCMD_SCREENTIP;
            MenuText = Label = Common.Properties.LocalizableResources.S_SENDCOPYCMD_LABEL;
            Screentip = Common.Properties.LocalizableResources.S_SENDCOPYCMD_SCREENTIP;
            Supertip = Common.Properties.LocalizableResources.S_SENDCOPYCMD_SUPERTIP;
        }

        public override long Execute()
        {
            Log.TraceEnter();

            // All sending is done by WSendLinkCmd's Execute, which calls the overrides below.
            var ret = base.Execute();

            Log.TraceExit();

            return ret;
        }

        protected override string GetMailTemplate( IWWeldaVoServer server )
        {
            // No mail template is used for copies.
            return string.Empty;
        }

        protected override Outlook.MailItem CreateMailItemInOutlook( Outlook.Application app, IWWeldaVoServer server )
        {
            return app.CreateItem( Outlook.OlItemType.olMailItem );
        }

        /// <summary>
        /// Returns true if at least one document had a mail file on disk, even when adding it to
        /// the mail failed. A failed add shows the attachment-size warning and moves on to the next
        /// document, while an error elsewhere, such as the type check in GetMailDocument, ends the
        /// loop with a generic warning.
        /// </summary>
        protected override bool SetMailAttachmentsInOutlook( Outlook.MailItem mailItem, IWObjects selectedDocuments, bool sendLatestVersion )
        {
            var hasPreparedOneAttachment = false;
            try
            {
                for( var index = 0 ; index < selectedDocuments.Count ; index++ )
                {
                    if ( GetMailDocument(selectedDocuments.Item( index )) is WMailDocument mailDocument && FileUtil.FileExists(mailDocument.MailFilePath) == 1)
                    {
                        hasPreparedOneAttachment = true;
                        try
                        {
                            mailItem.Attachments.Add( mailDocument.MailFilePath, Outlook.OlAttachmentType.olByValue );
                        }
                        catch ( Exception ex )
                        {
                            WProdCloudLog.PublishException( ExceptionType.Exception, ex, "CreateMailItemInOutlook" );

                            iwMessageBox.Show( Common.Properties.LocalizableResources.Outlook_Attachment_Size_Waring,
                                Common.Properties.LocalizableResources._WELDAVO_NORMAL,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning );
                        }

                        // Queued whether or not the add above succeeded.
                        WAgentCommunicator.SendBackgroundPurgeRequest( mailDocument.MailFilePath, 5 );
                    }
                }
            }
            catch ( Exception ex )
            {
                WProdCloudLog.PublishException( ExceptionType.Exception, ex, "CreateMailItemInOutlook" );

                iwMessageBox.Show( ex.Message, Common.Properties.LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
            return hasPreparedOneAttachment;
        }

        /// <summary>
        /// Left empty, so copies get no generated body on the Outlook path.
        /// </summary>
        protected override void SetMailBodyInOutlook( Outlook.MailItem mailItem, IWObjects selectedDocuments, bool sendLatestVersion )
        {
        }

        protected override void SetMailSubjectInOutlook( Outlook.MailItem mailItem, IWObjects selectedDocuments, bool sendLatestVersion )
        {
            mailItem.Subject = GetSubject( selectedDocuments );
        }

        /// <summary>
        /// Left empty, so copies get no generated body on the MAPI path.
        /// </summary>
        internal override void SetMailBodyWithMAPI( NativeMethods.MapiMessage msg, IWObjects selectedDocuments, bool sendLatestVersion )
        {
        }

        internal override void SetMailSubjectWithMAPI( NativeMethods.MapiMessage msg, IWObjects selectedDocuments, bool sendLatestVersion )
        {
            msg.subject = GetSubject( selectedDocuments );
        }

        /// <summary>
        /// Path list for the MAPI path, holding only mail files present on disk after
        /// GetMailDocument.
        /// </summary>
        protected override ArrayList GetFilesToAttach( IWObjects selectedDocuments, bool sendLatestVersion )
        {
            var files = new ArrayList();
            for( var index = 0 ; index < selectedDocuments.Count ; index++ )
            {
                if ( GetMailDocument( selectedDocuments.Item( index ) ) is WMailDocument mailDocument && FileUtil.FileExists( mailDocument.MailFilePath ) == 1 )
                {
                    files.Add( mailDocument.MailFilePath );
                }
            }
            return files;
        }

        /// <summary>
        /// Empty or multiple selections give an empty subject. A mail document supplies its own
        /// subject, and a plain WDocument is formatted with the send-by-link subject format from
        /// the server options. Types are compared exactly, so any other type, including a subclass,
        /// throws.
        /// </summary>
        protected string GetSubject( IWObjects selectedDocuments )
        {
            if ( selectedDocuments == null || selectedDocuments.Count != 1 )
                return string.Empty;

            if ( selectedDocuments.Item( 0 ).GetType() == typeof ( WMailDocument ) )
            {
                return ( (WMailDocument)selectedDocuments.Item( 0 ) ).GetSubject();
            }

            if ( selectedDocuments.Item( 0 ).GetType() == typeof ( WDocument ) )
            {
                var doc = (WDocument)selectedDocuments.Item( 0 );
                var format = WDocumentManager.GetFormatByType( WServerMgr.Instance.Options, IWEnumCaptionFormatType.IWCaptionFormat_OutlookSendByLink_Subject, string.Empty );

                return WDocumentManager.GetFormattedString( doc, format, IWEnumCaptionFormatType.IWCaptionFormat_OutlookSendByLink_Subject );
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Returns null for a null input, a document without a server, or a mail file that can
        /// neither be downloaded nor copied from the local file; a type other than exactly
        /// WMailDocument or WDocument throws.
        /// </summary>
        protected IWDocument GetMailDocument( IWObject selectedDoc )
        {
            WMailDocument wMailDocument = null;

            if ( selectedDoc == null )
                return null;

            if ( selectedDoc.GetType() == typeof ( WMailDocument ) )
            {
                wMailDocument = (WMailDocument)selectedDoc;
            }
            else if ( selectedDoc.GetType() == typeof ( WDocument ) )
            {
                // A plain document is wrapped so it gains a separate mail file path.
                wMailDocument = new WMailDocument((WDocument)selectedDoc);
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }

            var wWeldaVoServer = wMailDocument.Server;

            if ( wWeldaVoServer == null )
                return null;

            // Only a missing mail file, where FileExists returns 0, triggers a download.
            if ( FileUtil.FileExists( wMailDocument.MailFilePath ) == 0 )
            {
                if ( !DownloadDocument( wMailDocument, wMailDocument.MailFilePath ) )
                {
                    if ( FileUtil.FileExists( wMailDocument.FilePath ) == 1 && FileUtil.IsReadOnly( wMailDocument.FilePath ) && FileUtil.IsInUse( wMailDocument.FilePath ))
                    {
                        // when file is read only and in use, copy the original as local stub to avoid file not found exception
                        FileUtil.FileCopy(wMailDocument.FilePath, wMailDocument.MailFilePath, true); 
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            // Preparation runs only if the file is now present; otherwise the mail document is
            // still returned, and callers check its file again before attaching.
            if ( FileUtil.FileExists( wMailDocument.MailFilePath ) == 1)
            {
                Log.Debug(string.Format("attch document {0} to mail, path: {1}", wMailDocument.ID, wMailDocument.MailFilePath));

                try
                {
                    // A failure to remove the stored profile is ignored so the file is still
                    // prepared.
                    WDocProfileManager.RemoveDocumentProfile( wMailDocument.MailFilePath );
                }
                catch { }

                var enableSmartAttachment = GetEnableSmartAttachment();
                wMailDocument.PrepareMailFile( wWeldaVoServer.RestService.LoginUser, enableSmartAttachment );
            }
            return wMailDocument;
        }
    }
}
