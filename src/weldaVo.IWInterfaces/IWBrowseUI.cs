namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A command that lets the user pick objects in the browse form: what the form shows, and what
    /// it returned when it closed.
    /// </summary>
    public interface IWBrowseUI
    {
        IWBaseFormProperties FormProperties { get; set; }

        IWEnumObjectSelectionType SelectableWObjectType { set; }

        IWFormReturnResults FormReturnResults { get; }

        /// <summary>
        /// The window the form is shown over (a window handle).
        /// </summary>
        object ActiveWindowHWnd { set; }

        bool ShowServerList { set; }
    }
}
