using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwRestServices;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// COM-exposed command that only sets CommandExecuteStatus from the preferred server's
    /// reachability. It publishes no context items.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WPingCmd")]
    [ComVisible(true)]
    [Guid("121BF1DE-5531-400A-9426-1724DF3087C6")]
    public class WPingCmd : WBaseCommand
    {
        protected ArrayList _acceptedContextItems;
        protected ArrayList _returnedContextItems;
        protected Utilities _oUtil;
        protected IWWeldaVoServer _server;
        /// <summary>
        /// Constructor
        /// </summary>
        public WPingCmd()
            : base()
        {
            this.Name = typeof(WPingCmd).ToString();
            this.CommandType = IWCommandType.iWInternal;
            // Context items start out null here; anything reading them before the host assigns
            // them must cope with null.
            this.ContextItems = null;
            _oUtil = new Utilities();
            _server = null;
            // Both lists start empty, so this command advertises no accepted or returned context
            // item types.
            this.InitContextItemsHelper();
        }
        /// <summary>
        /// Sets the default input and return types for most commands.
        /// Other commands can just override these, or get their own.
        /// </summary>
        protected void InitContextItemsHelper()
        {
            _acceptedContextItems = new ArrayList();
            _returnedContextItems = new ArrayList();
        }
        /// <summary>
        /// Types of objects this command accepts.
        /// </summary>
        public override ArrayList AcceptedContextItems
        {
            get
            {
                return _acceptedContextItems;
            }
        }


        /// <summary>
        /// Tells weldaVo Work what the Execute method can return for this command.
        /// </summary>
        public override ArrayList ReturnedContextItems
        {
            get
            {
                return _returnedContextItems;
            }
        }
        /// <summary>
        /// Checks whether the preferred server is reachable and marks the command
        /// as succeeded if it is.
        /// </summary>
        /// <returns>Always zero.</returns>
        public override long Execute()
        {
            Log.TraceEnter();

            base.Execute();
            // The status is set to in-progress first so that an unreachable server, a missing
            // server or an exception all leave it at in-progress, never at succeeded.
            CommandExecuteStatus = IWCommandExecuteStatus.iCES_INPROGRESS;
            try
            {
                _server = WServerMgr.Instance.PreferredServer;
                // IsReachable is only evaluated when a preferred server exists. Evaluating it may
                // itself throw, which the catch below swallows.
                if (_server != null && _server.IsReachable)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iCES_SUCCEEDED;
                }
            }
            catch
            {
                // Ignore the exceptions
            }
            Log.TraceExit();
            return 0;
        }
    }
}
