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
        /// Keeps its own accepted-items list, returned by the AcceptedContextItems override.
        /// </summary>
        private ArrayList _acceptedContextItems;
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
            base.Initialize(context);
            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Resolves the newest version of the document named in the mailed-file properties. The out
        /// parameter receives the document matched by id. Both are null when no properties are
        /// given.
        /// </summary>
        private IWDocument GetLatestVersion(IWMailFileProperties wProps, out IWDocument wDoc)
        {
            wDoc = null;
            if (wProps == null)
                return null;

            // The flag is present only for the duration of the lookup. This keeps
            // GetLatestVersionById from prompting with errors. It is removed afterwards so later
            // commands sharing the context are not silenced.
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
            // The item name is registered with this exact spelling, so callers must use it as
            // written.
            _acceptedContextItems.Add("weldaVo.MailedDcoumentProperties");
            _acceptedContextItems.Add("weldaVo.AlwaysLatestVersion");
            _acceptedContextItems.Add("weldaVo.SelectedCommand");
        }
    }
}
