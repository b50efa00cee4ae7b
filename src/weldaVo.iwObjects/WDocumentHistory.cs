using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// An entry of a document's history, as the server's history JSON names it.
    /// </summary>
    public class WDocumentHistory
    {
        public IWDocumentHistoryType activity_code { get; set; }

        /// <summary>
        /// The program the activity happened in.
        /// </summary>
        public string application { get; set; }

        public string comments { get; set; }

        /// <summary>
        /// The machine the activity happened on.
        /// </summary>
        public string location { get; set; }

        public int pages_printed { get; set; }

        /// <summary>
        /// How long the document was edited.
        /// </summary>
        public long duration { get; set; }
    }
}
