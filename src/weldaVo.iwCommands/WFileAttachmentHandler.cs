/*
 * Attaches files to an Outlook item, placing them at the Word editor's cursor when the mail is
 * rich text. GetInstance reads the parent window handle, the secure-send flag and the current mail
 * item from context items, then builds a handler around the given attachments collection and Word
 * document. TryAttachFile attaches one path per call and records any path whose insertion throws
 * in LargeFiles. When secure send is off, it also shows a size warning at most once per handler.
 */
using weldaVo.Common.Properties;
using weldaVo.Utilities;
using iwForms;
using weldaVo.iwObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Outlook;
using weldaVo.IWInterfaces;
using Attachments = Microsoft.Office.Interop.Outlook.Attachments;
using Document = Microsoft.Office.Interop.Word.Document;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
namespace weldaVo.iwCommands
{
    public class WFileAttachmentHandler : IWFileAttachmentHandler
    {
        private readonly Attachments m_oAttachments;
        private readonly Document m_oWordDoc;
        protected readonly MailItem m_oMailItem;
        
        /// <summary>
        /// Owner for the warning box. It is null when the window-handle item is missing or is not
        /// an IntPtr.
        /// </summary>
        protected readonly IWin32Window m_oParentWindow;
        /// <summary>
        /// Set after the first warning, so later failures on the same handler only record the path.
        /// </summary>
        protected bool m_bWasLargeFileWarningShown;

        public bool IsSecureSendEnabled { get; protected set; }

        /// <summary>
        /// Collects each path whose insertion threw, in call order; retrying the same path adds it
        /// again.
        /// </summary>
        public List<string> LargeFiles { get; private set; } = new List<string>();
        
        protected WFileAttachmentHandler(object OutlookAttachments, object WordDocument, 
            object oMailItem, bool bIsSecureSendEnabled, IWin32Window parentWindow)
        {
            m_oAttachments = OutlookAttachments as Attachments;
            IsSecureSendEnabled = bIsSecureSendEnabled;
            m_oMailItem = oMailItem as MailItem;
            m_oWordDoc = WordDocument as Document;
            m_oParentWindow = parentWindow;
        }
        /// <summary>
        /// Leaves every field null and IsSecureSendEnabled false, so InsertAttachment returns
        /// without adding anything on such an instance.
        /// </summary>
        protected WFileAttachmentHandler()
        {
            
        }

        public static IWFileAttachmentHandler GetInstance(object OutlookAttachments,
            object WordDocument, IWContextItems oContextItems)
        {
            IWin32Window parentWindow = GetParentWindow(oContextItems);
            bool isSecureSendEnabled = GetIsSecureSendEnabled(oContextItems);
            // The "CurrentItem" entry is kept only if it is an Outlook MailItem; otherwise it is
            // null and attachments go to the default position.
            MailItem oMailItem = GetMailItem(oContextItems) as MailItem;
            
            return new WFileAttachmentHandler(OutlookAttachments, WordDocument, oMailItem, isSecureSendEnabled, parentWindow);
        }

        protected static object GetMailItem(IWContextItems context)
        {
            MailItem oMailItem = context?.ObjectByName("CurrentItem") as MailItem;

            if (oMailItem == null)
                return null;

            return oMailItem;
        }

        protected static IWin32Window GetParentWindow(IWContextItems context)
        {
            object parentWindow = context?.ItemByName("ActiveWindowHWnd")?.Object;

            if (parentWindow is IntPtr parentWindowPtr)
                return new WindowToken(parentWindowPtr);

            return null;
        }

        protected static bool GetIsSecureSendEnabled(IWContextItems context)
        {
            object isSecureSendEnabled = context?.ItemByName("IsSecureSendEnabled")?.Object;

            // Only a boxed bool counts. A missing item, or a string such as "true", gives false.
            if (isSecureSendEnabled is bool bIsSecureSendEnabled)
                return bIsSecureSendEnabled;

            return false;
        }

        public object Attachments => m_oAttachments;
        public object WordDoc => m_oWordDoc;
        
        public bool TryAttachFile(string sFilePath)
        {
            // An empty path or a file that does not exist returns false with no warning and no
            // entry in LargeFiles.
            if (!string.IsNullOrEmpty(sFilePath) && File.Exists(sFilePath))
            {
                try
                {
                    InsertAttachment(sFilePath);
                    // This also returns true when no attachments collection was supplied, because
                    // InsertAttachment then returns without adding.
                    return true;
                }
                catch (System.Exception)
                {
                    // Every exception from the insertion is handled as an oversized file. The path
                    // is recorded whether or not a warning is shown.
                    LargeFiles.Add(sFilePath);

                    if (!IsSecureSendEnabled && !m_bWasLargeFileWarningShown)
                    {
                        ShowGenericFileSizeWarning();
                        m_bWasLargeFileWarningShown = true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Insert file path to the Outlook attachment
        /// Attach file path via ""Attachments.Add" API
        /// </summary>
        /// <param name="sFilePath"></param>
        /// The second and third arguments in Outlook.Attachments.Add("""",,,) has dependency.
        /// If the position of those args is invalid, it returns exception.
        /// a) Null Or missing position &#x1F87A; Last cursor position of the email body
        /// b) Null Or missing Display Name &#x1F87A; will use filename as the Display Name
        /// c) For Outlook 2010,Outlook 2013 or above versions Invalid display name- the execution will go for try catch
        /// d) At last will try to attach only with file path-no cursor position and display name
        protected void InsertAttachment(string sFilePath)
        {
            if (m_oAttachments == null)
                return;

            // Cursor placement applies only to rich-text mail that also has a Word document.
            if (m_oMailItem != null && m_oMailItem.BodyFormat == OlBodyFormat.olFormatRichText && m_oWordDoc != null)
            {
                var charRange = m_oWordDoc?.Application?.Selection?.Start;

                // Start is nullable because of the null-conditional chain, so null fails this
                // test. A cursor at 0 also fails it and takes the default Add below.
                if (charRange > 0)
                {
                    m_oAttachments.Add(sFilePath, null, charRange, System.Type.Missing);
                    return;
                }
            }

            // With all optional arguments missing, Outlook chooses the position and uses the file
            // name as the display name.
            m_oAttachments.Add(sFilePath, System.Type.Missing, System.Type.Missing, System.Type.Missing);
        }

        protected void ShowGenericFileSizeWarning()
        {
            iwMessageBox.Show(m_oParentWindow, LocalizableResources.OL_LARGE_FILE_SIZE_EXCEEDED,
                LocalizableResources._WELDAVO_NORMAL,MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
