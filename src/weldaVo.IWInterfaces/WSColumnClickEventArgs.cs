using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A click on a column header of the workspace search list; a handler clears Sortable to keep
    /// the list from sorting by that column.
    /// </summary>
    public class WSColumnClickEventArgs : ColumnClickEventArgs
    {
        public WSColumnClickEventArgs(int column) : base(column)
        {
        }

        public bool Sortable { get; set; } = true;
    }
}
