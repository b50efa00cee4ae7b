using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Event arguments of RefreshServerInstance event.
    /// </summary>
    public class RefreshServerInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the server passed in.
        /// </summary>
        public IWWeldaVoServer In { get; set; }

        /// <summary>
        /// Gets or sets the refreshed server passed back.
        /// </summary>
        public IWWeldaVoServer Out { get; set; }
    }
}
