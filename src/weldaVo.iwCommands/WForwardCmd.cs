/*
 * Forwards the selected documents by mail and records an email entry in each document's history.
 * Execute marks the context to allow downloads and runs the inherited file-open path in email
 * mode. It then hands the same context to CMailCommon for the forward and runs an audit command
 * per selected document. Any exception is logged, reported through the ExecuteFailed event and,
 * outside unit tests, shown in an error box.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
//include namespaces

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.iwCommands;
using System.Drawing;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Summary description for WForwardCmd.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Guid("F6DBAE3F-1C0A-4D2D-B294-0B0186C1A449")]
    [ProgId("weldaVo.iwCommands.WForwardCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [System.Reflection.DefaultMember("Name")]
    public class WForwardCmd : WFileOpenCmd
    {
        /// <summary>
        /// Construtor
        /// </summary>
        public WForwardCmd()
        {
            //current class name
            this.Name = "weldaVo.iwCommands.WForwardCmd";
        }

        /// <summary>
        /// Values that are not an Image are stored as null because of the as cast.
        /// </summary>
        public override object Picture
        {
            get
            {
                return this._picture;
            }
            set
            {
                this._picture = value as Image;
            }
        }

        public override long Execute()
        {
            try
            {
                IWContextItems items = base.ContextItems;
                items.Add("weldaVo.Open.AllowDownload", true);
                base.FileOperation = IWEnumAttemptFileOperation.AttEmail;
                base.Execute(); //.net default fire PreExecute events
                CMailCommon mailOper = new CMailCommon(ref items, MailAction.Mail_Forward, this);
                mailOper.DoAction();

                IWObjects iwObjects = items.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
                if (iwObjects != null)
                {
                    // Only document objects are kept; if Filter returns null the audit loop is
                    // skipped.
                    iwObjects = iwObjects.Filter(WSTypes.WSDocument);

                    if (iwObjects != null)
                    {
                        foreach (object o in iwObjects)
                        {
                            // Stops at the first document whose audit command returns non-zero, so
                            // later documents get no history entry; a null entry gives -1 and also
                            // stops the loop.
                            if (AddMailAuditTrail(o as IWDocument) != 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.BaseException, e, this.ToString());

                this.CommandExecuteStatus = IWCommandExecuteStatus.OtherApplicationError;
                IWEnumCallbackStatusType pStatus = IWEnumCallbackStatusType.iwOKCommand;
                object pRetValue = null;
                // pStatus and pRetValue start as OK and null and go by ref so event handlers can
                // set them, but Execute never reads them back.
                Fire_ExecuteFailed(e, ref pRetValue, ref pStatus);

                // No error dialog is shown when the context carries weldaVo.UnitTest.
                if (this.ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(e, this.ToString(), null, true);
                    }
                }

                // Every caught exception ends with -1; audit results never change the return
                // value, which is 0 whenever no exception is thrown.
                return -1;
            }

            return 0;
        }

        private long AddMailAuditTrail(IWDocument idoc)
        {
            if (idoc != null)
            {
                IWContextItems items = new WContextItems
                {
                    { "weldaVo.AuditTrailType", IWDocumentHistoryType.iwDHEmail },
                    { "weldaVo.SelectedWObject", idoc }
                };

                WDocAuditCmd cmdAddAuditTrail = new WDocAuditCmd { ContextItems = items };
                return cmdAddAuditTrail.Execute();
            }

            return -1;
        }

        private Image _picture;
    }
}
