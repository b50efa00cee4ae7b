using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The event object of an HTML document event (IHTMLEventObj of the mshtml type library).
    /// Only its identity is declared; the client reads none of its members.
    /// </summary>
    [ComImport]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLEventObj
    {
    }

    /// <summary>
    /// The document of the WebBrowser control (HTMLDocument of the mshtml type library). Only its
    /// identity is declared; the client reads none of its members.
    /// </summary>
    [ComImport]
    [Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
    }
}
