using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Creates the context items handed to a co-authoring extension command.
    /// </summary>
    public static class IWorkContextItems
    {
        public static IManExt.IfIWorkContextItems NewInstance() => new WorkContextItems();

        private class WorkContextItems : IManExt.IfIWorkContextItems
        {
            private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

            public void Add(string name, object value)
            {
                int known = _items.FindIndex(i => i.Key == name);
                if (known >= 0)
                    _items[known] = new KeyValuePair<string, object>(name, value);
                else
                    _items.Add(new KeyValuePair<string, object>(name, value));
            }

            public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    /// <summary>
    /// Hands the client's documents to the co-authoring extension, and finds the document a
    /// co-authored copy stands for.
    /// </summary>
    public static class IWorkDocument
    {
        /// <summary>
        /// The document as the extension is given it, the document object being oDocument.
        /// </summary>
        public static IManExt.IfIWorkDocument CreateInstance(IWDocument oDocument, IWWeldaVoServer server) => new WorkDocument(oDocument);

        /// <summary>
        /// The latest document of the server's libraries that is checked out to the co-authored
        /// copy at location (its checkout path); null when none is. copyKind says how the caller
        /// holds the copy (the commands pass "imPortable"); the lookup does not depend on it.
        /// </summary>
        public static IWDocument GetCoauthoredDocument(string location, IWWeldaVoServer server, string copyKind)
        {
            foreach (string database in server.Databases)
            {
                var query = new WRestQuery();
                query.Add("checkout_path", location);
                IWDocument[] found = server.RestAgency.DocumentAgent.GetDocuments(database, query, out _);
                IWDocument doc = found?.LastOrDefault(d => string.Equals(d.checkout_path, location, System.StringComparison.OrdinalIgnoreCase));
                if (doc != null)
                    return doc;
            }
            return null;
        }

        private class WorkDocument : IManExt.IfIWorkDocument
        {
            public WorkDocument(IWDocument document)
            {
                DocumentObject = document;
            }

            public object DocumentObject { get; }
        }
    }

    /// <summary>
    /// Hands the client's options to the co-authoring extension.
    /// </summary>
    public static class IWorkOptions
    {
        public static IManExt.IfIWorkOptions CreateInstance(IWWeldaVoServer server, IWOptions options) => new WorkOptions(options);

        private class WorkOptions : IManExt.IfIWorkOptions
        {
            private readonly IWOptions _options;

            public WorkOptions(IWOptions options)
            {
                _options = options;
            }
        }
    }

    /// <summary>
    /// Hands the client's session with a server to the co-authoring extension.
    /// </summary>
    public static class IWorkSession
    {
        public static IManExt.IfIWorkSession CreateInstance(IWWeldaVoServer server) => new WorkSession(server);

        private class WorkSession : IManExt.IfIWorkSession
        {
            private readonly IWWeldaVoServer _server;

            public WorkSession(IWWeldaVoServer server)
            {
                _server = server;
            }

            public IManExt.IfIWorkDocument GetDocument(string documentId)
            {
                IWDocument doc = _server.RestAgency.DocumentAgent.GetDocument(WDocumentManager.GetPartialDocumentInfoFromID(documentId));
                return doc == null ? null : IWorkDocument.CreateInstance(doc, _server);
            }
        }
    }
}
