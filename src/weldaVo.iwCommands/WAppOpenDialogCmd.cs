/*
 * Prepares a COM-visible open-file dialog command that fills in context items and then hands off
 * to the base open command. It copies a string array of filter types into a list under the same
 * key, and adds a two-entry command list of labelled menu options.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    [Guid("C73C4299-30F8-48FB-9CB2-06ECF2D06DCE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WAppOpenDialogCmd")]
    [ComVisible(true)]
    [DefaultMember("Name")]
    public class WAppOpenDialogCmd : WFileOpenCmd
    {
        public WAppOpenDialogCmd()
        {
            Name = "weldaVo.iwCommands.WAppOpenDialogCmd";
            CommandType = IWCommandType.OpenWindow;
        }

        public override long Execute()
        {
            //Populating filter value received from external application in legacy format
            string[] legacyFilterTypes = ContextItems?.ObjectByName("weldaVo.Browse.FilterTypes") as string[];
            if (legacyFilterTypes != null)
            {
                // Only a string array is copied; if ContextItems is null, both the lookup and the
                // add are skipped.
                ContextItems?.Add("weldaVo.Browse.FilterTypes", new System.Collections.Generic.List<string>(legacyFilterTypes));
            }
            var ms = new ArrayList();
            // Each entry is "label@number": the localized label joined to the menu option's
            // integer value.
            ms.Add(string.Format("{0}@{1}", weldaVo.Common.Properties.LocalizableResources.IDS_OPEN, (int)MenuOption.File_Open));

            ms.Add(string.Format("{0}@{1}", weldaVo.Common.Properties.LocalizableResources.IDS_OPEN_LOCAL_FILE, (int)MenuOption.File_OpenLocal));
            ContextItems?.Add("weldaVo.CommandList", ms);
            // The context items are added first so they are present when the base Execute runs.
            return base.Execute();
        }

    }
}
