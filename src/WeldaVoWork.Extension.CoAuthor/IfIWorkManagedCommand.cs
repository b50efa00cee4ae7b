using System.Collections.Generic;

namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>
    /// A command of the co-authoring extension that the client creates by its class name and runs
    /// in process. Execute returns when the command is done.
    /// </summary>
    public interface IfIWorkManagedCommand
    {
        void Execute(IfIWorkContextItems contextItems, IfIWorkOptions options);
    }

    /// <summary>
    /// The named values the client hands to an extension command, in the order they were added.
    /// </summary>
    public interface IfIWorkContextItems : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Adds the value, or replaces the value already kept under the name.
        /// </summary>
        void Add(string name, object value);
    }

    /// <summary>
    /// A document of the client as the extension is given it.
    /// </summary>
    public interface IfIWorkDocument
    {
        /// <summary>
        /// The client's own document object.
        /// </summary>
        object DocumentObject { get; }
    }

    /// <summary>
    /// The client's options, as an extension command is run with them.
    /// </summary>
    public interface IfIWorkOptions
    {
    }

    /// <summary>
    /// The client's session with the document's server.
    /// </summary>
    public interface IfIWorkSession
    {
        /// <summary>
        /// The document version with the id ("LIBRARY!number.version") on the session's server,
        /// or null when the server has none.
        /// </summary>
        IfIWorkDocument GetDocument(string documentId);
    }
}
