using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A document on the server.
    /// </summary>
    public interface IWDocument
    {
        bool IsCheckedOut { get; }

        DateTime checkout_date { get; }

        DateTime EditDate { get; }
    }

    /// <summary>
    /// A workspace on the server.
    /// </summary>
    public interface IWWorkspace
    {
        DateTime ActivityDate { get; }
    }
}
