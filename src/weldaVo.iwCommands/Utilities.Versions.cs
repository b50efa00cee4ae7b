using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using iwForms;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The steps of the new-version dialog (Utilities.NewVersionForm.cs) that it leaves to helpers: the name a
    /// saved attachment gives its version, picking another document to version, and the text of
    /// the selected documents.
    /// </summary>
    public partial class Utilities
    {
        /// <summary>
        /// A file saved from a mail (the context names the mail's sender) is an attachment: the new
        /// version takes the attachment's file name, without its extension, so the server names the
        /// version after it. Other files leave the document as it is.
        /// </summary>
        internal static void SetDescriptionByAttachmentName(IWCommand wCmd, IWDocument wDoc)
        {
            IWContextItems items = wCmd?.ContextItems;
            if (items == null || wDoc == null)
            {
                return;
            }
            bool fromMail = !string.IsNullOrEmpty(items.ObjectByName("weldaVo.Email.SenderName") as string)
                || !string.IsNullOrEmpty(items.ObjectByName("weldaVo.Email.SenderEmailAddress") as string);
            string attachment = items.ObjectByName("weldaVo.Local.FileFullName") as string;
            string name = string.IsNullOrEmpty(attachment) ? null : Path.GetFileNameWithoutExtension(attachment);
            if (fromMail && !string.IsNullOrEmpty(name))
            {
                Log.Debug($"new version of {wDoc.ID} named after the attachment: {name}");
                wDoc.Description = name;
            }
        }

        /// <summary>
        /// Lets the user pick, in the open form of the preferred server, the document the local
        /// file becomes a new version of, and returns the virtual document of that new version
        /// (null when the server gives it no id). isCancel is true, with null, when the user
        /// cancelled the form or picked no document.
        /// </summary>
        internal static IWDocument PickAndCreateVersionVirtualDocument(WFileSaveCmd saveCmd, string localFileFullName, out bool isCancel)
        {
            Log.TraceEnter();
            isCancel = true;
            IWWeldaVoServer server = WServerMgr.Instance.PreferredServer;
            if (server == null)
            {
                Log.TraceExit("no server");
                return null;
            }
            var properties = new WOpenFormProperties
            {
                Caption = LocalizableResources.IDS_TITLE_NEWVERSION,
                SelectionType = IWEnumSelectionType.Single,
                SelectableWObjectType = IWEnumObjectSelectionType.Document,
                Actions = new ArrayList { LocalizableResources.W_SELECT + "@0" },
                UIMode = saveCmd.IsUIVisible && saveCmd.ContextItems?.ObjectByName("weldaVo.UnitTest") == null,
            };
            IWFormReturnResults results = WOpenFormBuilder.ShowForm(server, properties, saveCmd.ContextItems?.ObjectByName("ActiveWindowHWnd"));
            IWDocument target = results == null || results.SelectedActionID == -1 || results.SelectedWObjects == null
                ? null
                : results.SelectedWObjects.Cast<IWObject>().OfType<IWDocument>().FirstOrDefault();
            if (target == null)
            {
                Log.TraceExit("no document picked");
                return null;
            }
            isCancel = false;
            IWDocument virtualDoc = null;
            if (!string.IsNullOrEmpty(localFileFullName))
            {
                GetNewVerFileName(saveCmd, target, localFileFullName, out virtualDoc);
            }
            Log.TraceExit(virtualDoc?.ID);
            return virtualDoc;
        }

        /// <summary>
        /// The text with its placeholders filled from the selected documents: "%doc%" becomes the
        /// documents, each as #number v version "name" (joined by ", "), and "%userid%" the user
        /// logged on to the command's server. With bSendLatestVersion a document stands for its
        /// latest version; with bHtmlEncode the filled values are HTML-encoded (for a mail body).
        /// </summary>
        public static string GetTranslatedString(IWCommand wCmd, string input, IWObjects seledDocs, bool bSendLatestVersion, bool bHtmlEncode)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            Func<string, string> encode = text => bHtmlEncode ? WebUtility.HtmlEncode(text) : text;
            string result = input;
            if (result.IndexOf("%doc%", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var texts = (seledDocs?.Cast<IWObject>() ?? Enumerable.Empty<IWObject>()).OfType<IWDocument>().Select(doc =>
                {
                    IWDocument shown = bSendLatestVersion && wCmd != null ? GetLatestVersionById(wCmd, doc.Server, doc, out _) ?? doc : doc;
                    return encode($"#{shown.DocNum}v{shown.VersionNumber} \"{shown.Description}\"");
                });
                result = ReplaceText(result, "%doc%", string.Join(", ", texts));
            }
            if (result.IndexOf("%userid%", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                IWWeldaVoServer server = (wCmd as IWRequestServer)?.weldaVoServer ?? WServerMgr.Instance.PreferredServer;
                result = ReplaceText(result, "%userid%", encode(server?.LoginUserID ?? string.Empty));
            }
            return result;
        }

        private static string ReplaceText(string text, string placeholder, string value)
        {
            int at = 0;
            while ((at = text.IndexOf(placeholder, at, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                text = text.Substring(0, at) + value + text.Substring(at + placeholder.Length);
                at += value.Length;
            }
            return text;
        }
    }
}
