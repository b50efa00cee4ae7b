using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The e-mails the rename form lists, each an IWEmailRenameData.
    /// </summary>
    public interface IWEmailRenameDataSource : IEnumerable
    {
        int Count { get; }
    }
}
