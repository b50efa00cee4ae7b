/*
 * Defines an on-demand command that sets only its name, localized texts and the 24 image size;
 * Execute runs the base behaviour and always returns 0, with no work of its own.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using Com.weldaVo.iwCommandUtilities;


namespace weldaVo.iwCommands
{
    [ExcludeFromCodeCoverage]
    public class WSelectAttachsCmd : WBaseCommand
    {
        public WSelectAttachsCmd()
            : base()
        {
            Name = "weldaVo.iwCommands.WSelectAttachsCmd";
            CommandType = IWCommandType.OnDemand;
            Description = Common.Properties.LocalizableResources.S_WSELECTATTACHMENTSCMD_DESCRIPTION;
            MenuText = Common.Properties.LocalizableResources.S_WSELECTATTACHMENTSCMD_MENUTEXT;
            Label = Common.Properties.LocalizableResources.S_WSELECTATTACHMENTSCMD_LABEL;
            Screentip = Common.Properties.LocalizableResources.S_WSELECTATTACHMENTSCMD_SCREENTIP;
            // The supertip resource holds line breaks as literal backslash-n sequences, which are
            // turned into real newlines here.
            Supertip = Common.Properties.LocalizableResources.S_WSELECTATTACHMENTSCMD_SUPERTIP.Replace("\\n", "\n");
            iMageSize = IWEnumImageSize.iMageSize_24;
        }

        public override long Execute()
        {
            base.Execute();

            return 0;
        }
    }
}
