using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The mail commands' part of a mailed document: the copy of its file that goes into a mail
    /// (MailFilePath, in the temporary folder, one folder a document), the mail's subject, and
    /// the properties written into the copy so that a file saved from the mail is known again.
    /// </summary>
    public partial class WMailDocument
    {
        /// <summary>
        /// The document as a mailed document: itself when it is one, else a copy of it.
        /// </summary>
        public static WMailDocument GetInstance(IWDocument document)
        {
            return document as WMailDocument ?? new WMailDocument(document as WDocument
                ?? throw new ArgumentException("not a document of this client", nameof(document)));
        }

        /// <summary>
        /// Where the copy that is mailed is kept: weldaVo/Mail/&lt;id&gt;/&lt;name (number.version)&gt;.&lt;extension&gt;
        /// in the temporary folder, which is made when it is asked for.
        /// </summary>
        public string MailFilePath
        {
            get
            {
                string extension = DocExtension?.TrimStart('.');
                string name = WDocumentManager.ToFileName(WDocumentManager.GetFormattedFileName(this, null));
                string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "weldaVo", "Mail", WDocumentManager.ToFileName(ID ?? string.Empty))).FullName;
                return Path.Combine(folder, name + (string.IsNullOrEmpty(extension) ? "" : "." + extension));
            }
        }

        /// <summary>
        /// The subject of a mail that carries the document, in the format the options give it
        /// (IWCaptionFormat_OutlookSendByLink_Subject; see WDocumentManager.GetFormattedString).
        /// </summary>
        public string GetSubject()
        {
            const IWEnumCaptionFormatType subject = IWEnumCaptionFormatType.IWCaptionFormat_OutlookSendByLink_Subject;
            return WDocumentManager.GetFormattedString(this, WDocumentManager.GetFormatByType(WServerMgr.Instance.Options, subject, string.Empty), subject);
        }

        /// <summary>
        /// Readies the copy at MailFilePath for the mail: with smart attachments on, the sender's
        /// properties (this document, the login user and the e-mail address the server gave)
        /// replace those the sender had in it.
        /// </summary>
        public void PrepareMailFile(string loginUser, bool enableSmartAttachment)
        {
            string path = MailFilePath;
            if (!enableSmartAttachment || FileUtil.FileExists(path) != 1)
                return;
            var properties = new WMailFileProperties
            {
                DocumentId = ID,
                Database = Database,
                SenderId = loginUser,
                SenderEmail = Server?.LoginUser?.email ?? string.Empty,
                LastModified = File.GetLastWriteTimeUtc(path),
            };
            XElement all = ReadAll(path) ?? new XElement("mail");
            all.Elements("properties").Where(e => string.Equals((string)e.Attribute("senderemail"), properties.SenderEmail, StringComparison.OrdinalIgnoreCase)).Remove();
            all.Add(XElement.Parse(properties.ToXml()));
            WADSManager.WriteAlternateStream(path, PropertiesStream, all.ToString(SaveOptions.DisableFormatting), true);
        }
    }
}
