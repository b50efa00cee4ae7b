using System;
using weldaVo.IWInterfaces;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// A document's profile as a notification hands it to the plug-ins.
    /// </summary>
    public class WDocumentProfile
    {
        private WDocumentProfile(IWDocument document)
        {
            Document = document;
        }

        public IWDocument Document { get; }

        /// <summary>
        /// The profile of the document; null for no document.
        /// </summary>
        public static WDocumentProfile Parse(IWDocument document) => document == null ? null : new WDocumentProfile(document);
    }

    /// <summary>
    /// What a document notification tells the plug-ins: the document's profile and its server.
    /// </summary>
    public class WNotificationArgs : EventArgs
    {
        public WDocumentProfile DocumentProfile { get; set; }

        public string ServerName { get; set; }
    }
}
