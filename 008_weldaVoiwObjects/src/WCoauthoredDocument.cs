using System;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The co-authored copy of a document: the shared online file (an http or https address) that
    /// the co-authors edit while the document is checked out to it.
    /// </summary>
    public class WCoauthoredDocument
    {
        public WCoauthoredDocument(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        /// <summary>
        /// True when the file name is the address of a shared online copy.
        /// </summary>
        public bool IsValid => Uri.TryCreate(FileName, UriKind.Absolute, out Uri uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

        /// <summary>
        /// True when the document's checkout path is a co-authored copy.
        /// </summary>
        public static bool IsCoauthoredDocument(string checkoutPath) => new WCoauthoredDocument(checkoutPath).IsValid;
    }
}
