/*
 * Clears the WorkOffline flag under the current user's ADFS registered-servers key, but only when
 * exactly one of the listed process names has a running process. Execute always returns 1. It sets
 * SUCCEEDED only when the reset step ran, and registry errors are logged rather than thrown.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    [ComVisible(true)]
    [Guid("AB458FEE-A6D2-4CAF-B970-FE5A1809D105")]
    [ClassInterface(ClassInterfaceType.None)]
	[ProgId("weldaVo.iwCommands.WStartupRegKeyHandlerCmd")]
    [DefaultMember("Name")]
    public class WStartupRegKeyHandlerCmd : WBaseCommand
    {
        /// <summary>
        /// Names are matched with Process.GetProcessesByName, which takes names without the .exe
        /// extension; each entry is looked up separately.
        /// </summary>
        readonly HashSet<string> SupportedProcess = new HashSet<string>(new[] { "visio", /*visio 2013*/
            "winproj", /*project 2013*/
            "acrobat", /*acrobat*/
            "outlook", /*outlook 2013*/
            "powerpoint", /*powerpoint 2013*/
            "winword", /*word 2013*/
            "excel", /*excel 2013*/
            "acropro", /*PDF x pro 2019*/
            "AcroRd32", /*Adobe Acrobat */
            "powerpnt"  /*PowerPoint 2016 64bit*/
        });

        public WStartupRegKeyHandlerCmd() : base()
        {
            Name = "weldaVo.iwCommands.WStartupRegKeyHandlerCmd";
            CommandType = IWInterfaces.IWCommandType.iwSystemCommand;
        }

        public override long Execute()
        {
            Log.TraceEnter();
            base.Execute();

            if (OnlyOneProcessIsRunning())
            {
                ResetRegistryEntry();
				CommandExecuteStatus = IWInterfaces.IWCommandExecuteStatus.iwCOMMAND_EXECUTE_SUCCEEDED;
            }

            Log.TraceExit();
            return 1;
        }

        static void ResetRegistryEntry()
        {
            try
            {
                string subKey = @"Software\weldaVo\Work\10.0\ADFS\RegisteredServers";
                using (IfIWorkRegistryKey adfsKey = IWorkRegistry.CurrentUser().OpenSubKey(subKey, true))
                {
                    // A missing key or missing value yields null and nothing changes; a value that
                    // is not an int makes the cast throw, and the catch below logs it.
                    object workOfflineValue = adfsKey?.GetValue("WorkOffline");
                    if (workOfflineValue != null && (int)workOfflineValue != 0)
                    {
                        adfsKey.SetValue("WorkOffline", 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Counts distinct names that have at least one process, so several windows of one program
        /// count once. For example, two winword processes and one excel process give 2, so the
        /// result is false.
        /// </summary>
        bool OnlyOneProcessIsRunning()
        {
            var allRunningProcess = new HashSet<string>();
            foreach (var name in SupportedProcess)
            {
                var processList = Process.GetProcessesByName(name);
                if (processList.Length > 0)
                {
                    allRunningProcess.Add(processList[0].ProcessName);
                }
            }

            return allRunningProcess.Count == 1;
        }
    }
}
