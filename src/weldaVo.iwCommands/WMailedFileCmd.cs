/*
 * Opens the server document that a mailed file refers to. Execute takes the mailed-file properties
 * from the context and makes sure a server connection exists. It then looks up the referenced
 * document and its latest version by database and ID, and picks one of the two according to
 * weldaVo.AlwaysLatestVersion. The chosen document goes to WFileOpenCmd through the shared
 * context, and the open command's return value and status become this command's.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Edit an emailed file
    /// </summary>
    [ComVisible(true)]
    [Guid("28DDB23E-DEEF-438D-9236-E1152CF40BC7")]
    [ProgId("weldaVo.iwCommands.WMailedFileCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Name")]
    public class WMailedFileCmd : WBaseCommand
    {
        /// <summary>
        /// Backing list for the AcceptedContextItems override, filled once in the constructor.
        /// </summary>
        private ArrayList _acceptedContextItems;
        /// <summary>
        /// Connection set by HandleSnapConnect and then used for the version lookup.
        /// </summary>
        IWWeldaVoServer _server;

        public WMailedFileCmd()
        {
            this.Name = "weldaVo.iwCommands.WMailedFileCmd";
            this.CommandType = IWCommandType.iwFileSystemCommand;
            this.ContextItems = null;
            _acceptedContextItems = new ArrayList();
            InitContextItemsHelper();
        }

        #region Command Overrides
        public override ArrayList AcceptedContextItems
        {
            get
            {
                return _acceptedContextItems;
            }
        }

        public override long Initialize(IWContextItems context)
        {
            Log.TraceEnter();
            // Only delegates to the base class; always returns 0.
            base.Initialize(context);
            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Finds the document of the mailed file's properties (weldaVo.MailedDcoumentProperties),
        /// its latest version with weldaVo.AlwaysLatestVersion, and opens it for editing through
        /// the open command as weldaVo.SelectedWObject. No properties: InvalidContextItem.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            base.Execute();
            // The null-conditional sends a null ContextItems into the missing-properties branch
            // instead of throwing; the constructor starts it as null.
            IWMailFileProperties wProps = ContextItems?.ObjectByName("weldaVo.MailedDcoumentProperties") as IWMailFileProperties;
            if (wProps == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.InvalidContextItem;
                Log.TraceExit("no mailed document properties");
                return -1;
            }
            // A nonzero result from HandleSnapConnect means there is no usable connection, so the
            // command stops before any lookup.
            if (Utilities.HandleSnapConnect(this, ref _server) != 0)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCESNoConnection;
                Log.TraceExit("not connected");
                return -1;
            }

            // Returns the latest version and passes the directly looked-up document back through
            // wDoc; either may be null.
            IWDocument wLatestDoc = GetLatestVersion(wProps, out IWDocument wDoc);
            // With the flag set the latest version is opened, otherwise the document the
            // properties name. A null choice fails even if the other one was found.
            IWDocument wSelectedDoc = Utilities.GetCtx(ContextItems, "weldaVo.AlwaysLatestVersion") ? wLatestDoc : wDoc;
            if (wSelectedDoc == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteFailed;
                Log.TraceExit($"no document {wProps.DocumentId} on the server");
                return -1;
            }
            // The choice is written into the shared context so that WFileOpenCmd, initialised with
            // the same collection, opens it. The item stays in the context afterwards.
            ContextItems.Add("weldaVo.SelectedWObject", wSelectedDoc);
            WFileOpenCmd openCmd = new WFileOpenCmd();
            openCmd.Initialize(ContextItems);
            long ret = openCmd.Execute();
            CommandExecuteStatus = openCmd.CommandExecuteStatus;
            Log.TraceExit(ret.ToString());
            return ret;
        }

        private IWDocument GetLatestVersion(IWMailFileProperties wProps, out IWDocument wDoc)
        {
            wDoc = null;
            if (wProps == null)
                return null;

            // weldaVo.NoPromptErrorMessage is present in the context only while the lookup runs,
            // and is removed right after it returns.
            ContextItems.Add("weldaVo.NoPromptErrorMessage", new object());
            IWDocument wLatestDoc = Utilities.GetLatestVersionById(this, _server, new WObject(wProps.Database, wProps.DocumentId), out wDoc);
            ContextItems.RemoveByName("weldaVo.NoPromptErrorMessage");
            return wLatestDoc;
        }

        #endregion

        private void InitContextItemsHelper()
        {
            _acceptedContextItems.Add("ApplicationName");
            _acceptedContextItems.Add("weldaVo.SelectedWObject");
            _acceptedContextItems.Add("weldaVo.SelectedWObjects");
            _acceptedContextItems.Add("weldaVo.MailedDcoumentProperties");
            _acceptedContextItems.Add("weldaVo.AlwaysLatestVersion");
            _acceptedContextItems.Add("weldaVo.SelectedCommand");
        }
    }
}
