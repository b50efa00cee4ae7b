/*
 * Links a source document to its fixed-format version through the document agent of the server
 * that holds the source, returning 0 when the agent reports success and -1 otherwise.
 */
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.iwRestServices;

namespace weldaVo.iwCommands
{
    public class WRelateDocumentsCmd
    {
        public int RelateFixedFormatDocument(IWDocument sourceDocument, IWDocument fixedFormatDocument)
        {
            if (!WServerMgr.Instance.Connect2DocServer(sourceDocument, null).RestAgency.DocumentAgent.RelateFixedFormatDocument(sourceDocument, fixedFormatDocument))
                return -1;
            else
                return 0;
        }
    }
}
