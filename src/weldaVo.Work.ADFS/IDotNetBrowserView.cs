namespace weldaVo.Work.ADFS
{
    /// <summary>
    /// The browser view the sign-in window hosts while the user signs in.
    /// </summary>
    public interface IDotNetBrowserView
    {
    }
}
