using System;
using System.Collections;
using System.Net;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// What a command's success, cancel or refresh notification carries: the context and the
    /// status, which a handler may change.
    /// </summary>
    public class WCommandCallbackEventArgs : EventArgs
    {
        public object Context { get; set; }

        public IWEnumCallbackStatusType Status { get; set; }
    }

    /// <summary>
    /// What a command's failure notification carries: the error besides the context and status.
    /// </summary>
    public class WCommandExceptionCallbackEventArgs : WCommandCallbackEventArgs
    {
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Handler of a command's success, cancel or refresh notification; the sender is the command.
    /// </summary>
    public delegate void WCommandEventHandler(object pMyInterface, WCommandCallbackEventArgs e);

    /// <summary>
    /// Handler of a command's failure notification.
    /// </summary>
    public delegate void WCommandFailedEventHandler(object pMyInterface, WCommandExceptionCallbackEventArgs e);

    /// <summary>
    /// Base of the commands: their presentation, their context items and status, and the events
    /// that tell the host how Execute ended.
    /// </summary>
    public abstract class WBaseCommand : IWCommand, IWCmdException
    {
        protected const string _WELDAVO_COMMAND_CUSTOM_PROPERTIES_ = "weldaVo.Command.CustomProperties";
        protected const string _WELDAVO_SELECTED_WOBJECT_ = "weldaVo.SelectedWObject";
        protected const string _WELDAVO_SELECTED_WOBJECTS_ = "weldaVo.SelectedWObjects";
        // The name of an ADS_Operation: what to do with the profile kept with a local file.
        protected const string _WELDAVO_ADS_OPERATION = "weldaVo.ADS.Operation";
        protected const string _WELDAVO_NRL_FILE_NAME_ = "weldaVo.Nrl.FileName";
        protected const string _WELDAVO_RETURN_FILE_NAME_ = "weldaVo.Return.FileName";
        protected const string _WELDAVO_SERVER_TOKEN_ = "weldaVo.Server.Token";

        private IWOptions _options;

        public event WCommandEventHandler ExecuteSucceeded;
        public event WCommandFailedEventHandler ExecuteFailed;
        public event WCommandEventHandler OnCancel;
        public event WCommandEventHandler OnRefresh;

        public string Name { get; set; }
        public IWCommandType CommandType { get; set; }
        public string Description { get; set; }
        public string MenuText { get; set; }
        public string Label { get; set; }
        public string Screentip { get; set; }
        public string Supertip { get; set; }
        public IWEnumImageSize iMageSize { get; set; }
        public virtual object Picture { get; set; }

        public IWContextItems ContextItems { get; set; }

        public IWCommandExecuteStatus CommandExecuteStatus { get; set; }

        public bool IsUIVisible { get; set; } = true;

        public IWEnumSelectionType SelectionType { get; set; }

        /// <summary>
        /// The client options; those of the server manager unless set.
        /// </summary>
        public IWOptions Options
        {
            get => _options ?? WServerMgr.Instance.Options;
            set => _options = value;
        }

        public virtual ArrayList AcceptedContextItems { get; protected set; } = new ArrayList();

        public virtual ArrayList ReturnedContextItems { get; protected set; } = new ArrayList();

        /// <summary>
        /// Marks the command as running and logs the context items it was given; derived
        /// commands call it first.
        /// </summary>
        public virtual long Execute()
        {
            CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_RUNNING;
            if (ContextItems != null && Log.IsDebugEnabled)
            {
                foreach (IWContextItem item in ContextItems)
                    Log.Debug($"{Name}: context item {item.Name} = {item.Object}");
            }
            return 0;
        }

        /// <summary>
        /// Takes the context items the command is to run with; 0 on success.
        /// </summary>
        public virtual long Initialize(IWContextItems context)
        {
            ContextItems = context;
            return 0;
        }

        public virtual ulong Update()
        {
            return 0;
        }

        /// <summary>
        /// Connects to the server (the preferred server when none is given) unless it is connected
        /// already: 0 when connected, with the server in server, else IW_EXECUTE_STATUS_FAILURE.
        /// </summary>
        protected long SnapConnect(ref IWWeldaVoServer server)
        {
            if (server == null || !server.Connected)
                WServerMgr.Instance.SnapConnect(null, ref server, ContextItems);
            return server != null && server.Connected ? 0 : (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;
        }

        /// <summary>
        /// The selection of the Word document (an Outlook item's editor): where the user types;
        /// null when it is no Word document.
        /// </summary>
        protected static object GetWordSelection(object wordDocument)
        {
            return (wordDocument as Microsoft.Office.Interop.Word.Document)?.Application?.Selection;
        }

        /// <summary>
        /// Lets go of what the last run left: the context items, and the status back to ready.
        /// </summary>
        public virtual void Clear()
        {
            ContextItems = null;
            CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_READY;
        }

        protected void Fire_ExecuteSucceeded(ref IWEnumCallbackStatusType status)
        {
            object context = ContextItems;
            Fire_ExecuteSucceeded(ref context, ref status);
        }

        protected void Fire_ExecuteSucceeded(ref object context, ref IWEnumCallbackStatusType status)
        {
            Raise(ExecuteSucceeded, ref context, ref status);
        }

        protected internal void Fire_ExecuteFailed(Exception error, ref object context, ref IWEnumCallbackStatusType status)
        {
            Log.Error($"{Name} failed", error);
            var args = new WCommandExceptionCallbackEventArgs { Context = context, Status = status, Exception = error };
            ExecuteFailed?.Invoke(this, args);
            context = args.Context;
            status = args.Status;
        }

        /// <summary>
        /// Raises a notification; the context and status come back as the handlers left them.
        /// </summary>
        private void Raise(WCommandEventHandler handler, ref object context, ref IWEnumCallbackStatusType status)
        {
            var args = new WCommandCallbackEventArgs { Context = context, Status = status };
            handler?.Invoke(this, args);
            context = args.Context;
            status = args.Status;
        }

        /// <summary>
        /// Records a failed server call: the status becomes NoConnectionFailure when the server
        /// did not answer, else Failed; ExecuteFailed is fired and the error shown when the UI is
        /// visible.
        /// </summary>
        public virtual void CheckWebException(WebException exception)
        {
            var response = exception?.Response as HttpWebResponse;
            CommandExecuteStatus = response == null ? IWCommandExecuteStatus.NoConnectionFailure : IWCommandExecuteStatus.Failed;
            Fail(exception, $"{Name}: server call failed ({(response != null ? (int)response.StatusCode : -1)})", false);
        }

        /// <summary>
        /// Records any other failure: the status becomes Failed, ExecuteFailed is fired and the
        /// error shown when the UI is visible or showErrorBox is set.
        /// </summary>
        public virtual void CheckCommonException(Exception exception, string source = null, bool showErrorBox = false)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.Failed;
            Fail(exception, source ?? Name, showErrorBox);
        }

        private void Fail(Exception exception, string source, bool showErrorBox)
        {
            object context = ContextItems;
            var status = IWEnumCallbackStatusType.iwFailed;
            Fire_ExecuteFailed(exception, ref context, ref status);
            bool noDialogs = ContextItems?.ObjectByName("weldaVo.UnitTest") != null;
            using (new EnableThemingInScope(true))
                iwErrorBox.Show(exception, source, null, (IsUIVisible || showErrorBox) && !noDialogs);
        }

        protected internal void Fire_OnCancel()
        {
            object context = ContextItems;
            var status = IWEnumCallbackStatusType.iwCancel;
            Raise(OnCancel, ref context, ref status);
        }

        protected void Fire_OnRefresh()
        {
            object context = ContextItems;
            var status = IWEnumCallbackStatusType.iCS_NoAction;
            Raise(OnRefresh, ref context, ref status);
        }
    }
}
