using System;
using System.IO;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;

using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// What a mail command makes of each e-mail it was given.
    /// </summary>
    public enum MailAction
    {
        Mail_Relply,
        Mail_ReplyAll,
        Mail_Forward,
    }

    /// <summary>
    /// The part the reply, reply-all and forward commands share. After their open has fetched the
    /// selected documents (weldaVo.SelectedWObjects, each with its FilePath), each e-mail (.msg or
    /// .eml) is opened in Outlook and answered or forwarded, and the new mail is shown for the
    /// user to finish. A document that is no e-mail gets no mail, and the user is told (unless
    /// weldaVo.UnitTest is given); with nothing selected nothing is done.
    /// </summary>
    public class CMailCommon
    {
        private readonly IWContextItems _contextItems;
        private readonly MailAction _action;
        private readonly IWCommand _command;

        public CMailCommon(ref IWContextItems contextItems, MailAction action, IWCommand command)
        {
            _contextItems = contextItems;
            _action = action;
            _command = command;
        }

        /// <summary>
        /// Makes and shows one mail for each e-mail of the selection.
        /// </summary>
        public void DoAction()
        {
            Log.TraceEnter(_action.ToString());
            IWObjects documents = (_contextItems?.ObjectByName(WCommandConstString.SelectedWObjects) as IWObjects)?.Filter(WSTypes.WSDocument);
            if (documents == null || documents.Count == 0)
            {
                Log.TraceExit("nothing selected");
                return;
            }

            Outlook.Application outlook = null;
            foreach (IWDocument document in documents)
            {
                if (!IsEmail(document))
                {
                    Log.Warn($"{document.ID} is no e-mail");
                    if (_contextItems.ObjectByName(WCommandConstString.UnitTest) == null && (_command?.IsUIVisible ?? true))
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.W_NOT_EMAIL, WDocumentManager.GetFormattedFileName(document, _command?.Options)),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    continue;
                }
                if (FileUtil.FileExists(document.FilePath) != 1)
                {
                    Log.Warn($"{document.ID} has no local file");
                    continue;
                }

                outlook = outlook ?? new Outlook.Application();
                var mail = (Outlook.MailItem)outlook.Session.OpenSharedItem(document.FilePath);
                Outlook.MailItem answer = _action == MailAction.Mail_Forward ? mail.Forward()
                    : _action == MailAction.Mail_ReplyAll ? mail.ReplyAll() : mail.Reply();
                answer.Display();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// True for a document kept as a .msg or .eml file.
        /// </summary>
        private static bool IsEmail(IWDocument document)
        {
            string extension = (document.DocExtension ?? Path.GetExtension(document.FilePath ?? string.Empty)).TrimStart('.');
            return string.Equals(extension, "msg", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, "eml", StringComparison.OrdinalIgnoreCase);
        }
    }
}
