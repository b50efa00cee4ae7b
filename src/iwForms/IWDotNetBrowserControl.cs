using weldaVo.IWInterfaces;

namespace iwForms
{
    /// <summary>
    /// A browser control on the DotNetBrowser engine.
    /// </summary>
    public interface IWDotNetBrowserControl : IWBrowserControl
    {
    }
}
