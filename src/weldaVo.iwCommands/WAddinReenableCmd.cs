/*
 * Reads a registry path from the "param" entry of the custom-properties context item and sets that
 * key's LoadBehavior value to 3. The key is opened under HKLM when the path contains "clicktorun"
 * in any letter case, and under HKCU otherwise. Execute returns iwError with a failed status when
 * the parameter is missing or any step throws, and iwSuccess otherwise. The constructor registers
 * the custom-properties item as the only accepted context item.
 */
using weldaVo.Utilities;
using weldaVo.IWInterfaces;

using Microsoft.Win32;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    #region WAddinReenableCmd
    /// <summary>
    /// resets LoadBehavior of the add-in registry key given in the custom properties,
    /// so that the add-in is loaded again.
    /// </summary>
    [ComVisible(true)]
    [ProgId("weldaVo.iwCommands.WAddinReenableCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("58F3F8F3-532B-4E91-A722-147772A65171")]
    [System.Reflection.DefaultMember("Name")]
    public class WAddinReenableCmd : WBaseCommand
    {
        ArrayList _acceptedContextItems;
        /// <summary>
        /// Name of the registry value that is read and written under the add-in key.
        /// </summary>
        string strLoadBehavior = "LoadBehavior";
        public WAddinReenableCmd()
        {
            this.Name = "weldaVo.iwCommands.WAddinReenableCmd";
            this.CommandType = IWCommandType.iwCommandOutOfProc;
            this.ContextItems = null;
            _acceptedContextItems = new ArrayList();
            InitContextItemsHelper();
        }

        public override ArrayList AcceptedContextItems
        {
            get { return _acceptedContextItems; }
        }

        public override long Execute()
        {
            Log.TraceEnter();
            base.Execute();

            // Status starts as complete and is lowered to failed only on the error paths below.
            CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteComplete;
            RegistryKey regLocalMachine;
            try
            {
                // Both lookups are null-conditional, so a missing property bag or "param" entry
                // yields null and takes the error return below; a null ContextItems throws and
                // lands in the outer catch.
                string strAddinRegistry = (ContextItems.ObjectByName(_WELDAVO_COMMAND_CUSTOM_PROPERTIES_) as IWContextItems)?.ObjectByName("param")?.ToString();
                if (string.IsNullOrEmpty(strAddinRegistry))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;
                    Log.TraceExit();
                    return (long)iwResult.iwError;
                }


                //determine if this command should be executed for CU or LM registry path
                if (strAddinRegistry.ToLower().Contains("clicktorun"))
                    regLocalMachine = Registry.LocalMachine;
                else
                    regLocalMachine = Registry.CurrentUser;

                using (RegistryKey werA = regLocalMachine)
                {
                    // Open the sub-key,updating loadbehavior is to let KB slient even finds it back in next run no matter it is CU or LM 
                    RegistryKey werB = regLocalMachine.OpenSubKey(strAddinRegistry, true);

                    // Example: if the key is missing, OpenSubKey gives null, GetValue throws
                    // inside this try, the value stays 3 and nothing is written, so Execute still
                    // succeeds. If the key exists without a LoadBehavior value, GetValue returns
                    // null and Convert.ToInt32 gives 0, so the value is rewritten to 3.
                    int nReadValue = 3;
                    try
                    {
                        nReadValue = Convert.ToInt32(werB.GetValue(strLoadBehavior));
                    }
                    catch (System.Exception) { }

                    // A stored 2 is overwritten with 3, and a stored 3 is left untouched. A
                    // non-numeric value throws in the conversion, keeps the default of 3 and is
                    // not rewritten.
                    if (nReadValue != 3)
                    {
                        werB.SetValue(strLoadBehavior, 3);
                    }
                    if (werB != null)
                        werB.Close();
                }

            }
            catch (System.Exception)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;
                Log.TraceExit();
                return (long)iwResult.iwError;
            }

            Log.TraceExit();
            return (long)IWEnumCallbackStatusType.iwSuccess;
        }



        private void InitContextItemsHelper()
        {
            _acceptedContextItems.Add(_WELDAVO_COMMAND_CUSTOM_PROPERTIES_);
        }
    }
    #endregion
}
