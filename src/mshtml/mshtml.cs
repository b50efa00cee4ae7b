/*
 * Declares the COM interop delegate for a document click event, taking the event object and
 * returning a bool.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_onclickEventHandler")]
    public delegate bool HTMLDocumentEvents2_onclickEventHandler([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
                    
}
