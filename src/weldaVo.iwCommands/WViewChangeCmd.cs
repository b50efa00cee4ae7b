/*
 * Presents a command with localized labels and tips. Execute only runs the base logging and
 * returns 0, and both context item lists stay empty.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Log = weldaVo.Utilities.Log;

namespace weldaVo.iwCommands
{
    [ExcludeFromCodeCoverage]
    public class WViewChangeCmd : WBaseCommand
    {
        private ArrayList _acceptedContextItems;
        private ArrayList _returnedContextItems;

        #region Constructor

        public WViewChangeCmd()
        {
            // Set default name (should match string entry in CommandTable element) 
            Name = "weldaVo.iwCommands.WViewChangeCmd";

            // Set supported command types : Http
            CommandType = IWCommandType.iwCmdTpHttp;

            // Set the Command's General Properties.
            Description = Common.Properties.LocalizableResources.S_WVIEWCHANGECMD_DESCRIPTION;
            MenuText = Common.Properties.LocalizableResources.S_WVIEWCHANGECMD_MENUTEXT;

            // Set Commands Presentation Inteface Properties values.
            Label = Common.Properties.LocalizableResources.S_WVIEWCHANGECMD_LABEL;
            Screentip = Common.Properties.LocalizableResources.S_WVIEWCHANGECMD_SCREENTIP;
            // Turns the two-character sequence backslash-n in the resource text into real line
            // breaks for the tooltip.
            Supertip = Common.Properties.LocalizableResources.S_WVIEWCHANGECMD_SUPERTIP.Replace(@"\n", "\n");
            _acceptedContextItems = new ArrayList();
            _returnedContextItems = new ArrayList();

            // Init context items
            InitContextItemsHelper();
        }

        /// <summary>
        /// Both properties return the lists built in the constructor, which stay empty because
        /// InitContextItemsHelper adds nothing.
        /// </summary>
        public override ArrayList AcceptedContextItems => _acceptedContextItems;

        public override ArrayList ReturnedContextItems => _returnedContextItems;
        private void InitContextItemsHelper()
        {
        }

        #endregion

        /// <summary>
        /// Runs only the base command's logging and always returns 0.
        /// </summary>
        public override long Execute()
        {
            //Log the input parameters
            base.Execute();

            return 0;
        }

        public override ulong Update()
        {
            // Defers entirely to the base command's state.
            return base.Update();
        }
    }
}
