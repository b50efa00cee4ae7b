/*
 * Checks the XML of mailed-document properties in the context against the logged-in user and
 * removes that user's matching tag entries. Execute parses the XML into tags and uses the first
 * tag whose database and document ID resolve to a server. It builds a property set for that
 * server's login user and looks for a match. On success it puts back the remaining XML and adds
 * the matched entry's XML under "MatchedSmartPDDocTagXml". Every path except an exception returns
 * SUCCESS, so callers must read CommandExecuteStatus for the outcome.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Command that supports SMARTTAGS web action.
    /// 
    /// This command is usually required to be executeSync. Upon successful execution of this command, it will stuff back properties
    /// of mailed document which should be indexable (full-text, config as well as user defined keywords) into smart PDF. These properties 
    /// will be searchable through the PDF document metadata.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("9d63a8ef-9247-4588-a90b-e7172d23e270")]
    [ProgId("weldaVo.iwCommands.WSmartDocumentTagsCmd")]
    public class WSmartDocumentTagsCmd : WBaseCommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public WSmartDocumentTagsCmd()
        {
            this.Name = "weldaVo.iwCommands.WSmartDocumentTagsCmd";
            this.CommandType = IWCommandType.iwSynchronous;
        }

        /// <summary>
        /// Function to return properties of mailed document.
        /// </summary>
        /// <returns>0 if SUCCESS, -1 otherwise.</returns>
        public override long Execute()
        {
            Log.TraceEnter();
            try
            {
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwExecuting;

                base.Execute();

                string docTagsXml = this.ContextItems.ObjectByName(IWContextItemName.iwMailedDocumentXmlProperties) as string;

                if (string.IsNullOrEmpty(docTagsXml))
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                    Log.TraceExit();
                    return (long)IWError.SUCCESS;
                }

                // The XML is removed before parsing and is only added back on the success path.
                // Any later early return therefore leaves the context without it.
                this.ContextItems.RemoveByName(IWContextItemName.iwMailedDocumentXmlProperties);

                var smartTags = SmartPDFDocTags.Create(docTagsXml);

                if (smartTags.Tags.Count() == 0)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                    Log.TraceExit();
                    return (long)IWError.SUCCESS;
                }

                var serverMan = WServerMgr.Instance;
                IWWeldaVoServer server = null;
                IWMailFileProperties sender = null;
                // The first tag whose database and document ID resolve to a server wins, and that
                // tag becomes the sender whose document ID, timestamp and database are used below.
                foreach (var prop in smartTags.Tags)
                {
                    server = serverMan.GetServer(new WObject(prop.Database, prop.DocumentId));
                    if (server != null)
                    {
                        sender = prop;
                        break;
                    }
                }

                if (server == null || server.IsConnected == IWEnumConnectionMode.iwOffline)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwServerOffline;
                    Log.TraceExit();
                    return (long)IWError.SUCCESS;
                }

                // The sender identity comes from the server's login user, so matching checks that
                // the current user sent this document; LastModified is converted to UTC for the
                // comparison.
                var senderProp = new WMailFileProperties()
                {
                    DocumentId = sender.DocumentId,
                    SenderId = server.LoginUser.id,
                    SenderEmail = server.LoginUser.email,
                    LastModified = sender.LastModified.ToUniversalTime(),
                    Database = sender.Database
                };

                if (!smartTags.FindMatch(senderProp))
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                    Log.TraceExit();
                    return (long)IWError.SUCCESS;
                }

                var modDateStr = this.ContextItems.ObjectByName("PDDocModifiedDate") as string;
                DateTime modDate;
                if (!string.IsNullOrEmpty(modDateStr) && Utilities.TryParse(modDateStr, out modDate))
                {
                    // A PDF modified less than 10 seconds after the tag's LastModified is treated
                    // as cancelled. For example, 12:00:08 against 12:00:00 gives 8 seconds. A
                    // modification date earlier than LastModified also gives a value below 10.
                    if (modDate.Subtract(senderProp.LastModified).TotalSeconds < 10)
                    {
                        this.CommandExecuteStatus = IWCommandExecuteStatus.iwUserCancelled;
                        Log.TraceExit();
                        return (long)IWError.SUCCESS;
                    }
                }

                // Removes every entry matching the sender, so the XML put back into the context no
                // longer holds this user's tags for the document.
                smartTags.RemoveAllMatches(senderProp);

                this.ContextItems.Add(IWContextItemName.iwMailedDocumentXmlProperties, smartTags.ToString());
                this.ContextItems.Add("MatchedSmartPDDocTagXml", senderProp.ToXml());
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwSuccess;
                Log.TraceExit();
                return (long)IWError.SUCCESS;
            }
            catch (Exception e)
            {
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwExecutionFailed;
                WProdCloudLog.PublishException(ExceptionType.iwCommand, e, this.ToString());
                Log.TraceExit();
                return (long)IWError.WERROR;
            }
        }
    }
}
