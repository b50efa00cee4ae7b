using System;
using weldaVo.Utilities;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// Delivers a form event to a plug-in.
    /// </summary>
    public delegate void WFormActionHandler(object sender, EventArgs e);

    /// <summary>
    /// The plug-in host of Outlook ("outlook" plug-ins): it tells them about the form that picks
    /// documents to attach to a mail.
    /// </summary>
    public class OutlookPlugInHost : WPlugInHost
    {
        public new enum SupportedActions
        {
            InitializeAttachForm,
            PreAttachFormOK,
            PostAttachFormOK,
            CancelAttachForm,
        }

        public event WFormActionHandler OnInitializeAttachForm;
        public event WFormActionHandler OnPreAttachFormOK;
        public event WFormActionHandler OnPostAttachFormOK;
        public event WFormActionHandler OnCancelAttachForm;

        public override bool LoadPlugIns()
        {
            return base.LoadPlugIns("outlook");
        }

        protected override MulticastDelegate MapToActionDelegate(object actionEnum)
        {
            if (!(actionEnum is SupportedActions action))
            {
                Log.Error(string.Format("not supported action: {0}", actionEnum));
                return null;
            }
            switch (action)
            {
                case SupportedActions.InitializeAttachForm:
                    return OnInitializeAttachForm;
                case SupportedActions.PreAttachFormOK:
                    return OnPreAttachFormOK;
                case SupportedActions.PostAttachFormOK:
                    return OnPostAttachFormOK;
                default:
                    return OnCancelAttachForm;
            }
        }
    }
}
