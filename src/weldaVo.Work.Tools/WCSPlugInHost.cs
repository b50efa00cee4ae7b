/*
 * Loads the "wcs" plug-in set and maps notification enum values to the delegates subscribed on
 * this host's events; no action values are mapped.
 */
using System;
using weldaVo.Utilities;


namespace weldaVo.Work.Tools
{
    using Work;

    public class WCSPlugInHost : WPlugInHost, IWCSPlugInHost, IWCSPlugInHostNotifications
    {
        public enum SupportedNotifications
        {
            OnBeforeEMailUpload,
            OnDummy
        }

        public WCSPlugInHost() : base()
        {
        }

        public event WEMailUploadNotificationHandler OnBeforeEMailUpload;

        public override bool LoadPlugIns()
        {
            return base.LoadPlugIns("wcs");
        }

        /// <summary>
        /// Returns null for every action value.
        /// </summary>
        protected override MulticastDelegate MapToActionDelegate(object actionEnum)
        {
            MulticastDelegate del = null;
            return del;
        }

        protected override MulticastDelegate MapToNotificationDelegate(object notificationEnum)
        {
            MulticastDelegate del = null;

            SupportedNotifications notification;

            // Any value that cannot be converted to SupportedNotifications goes to the base
            // mapping instead.
            try
            {
                notification = (SupportedNotifications)Convert.ChangeType(
                    notificationEnum, typeof(SupportedNotifications));
            }
            catch
            {
                return base.MapToNotificationDelegate(notificationEnum);
            }

            switch (notification)
            {
                case SupportedNotifications.OnBeforeEMailUpload:
                    // Takes the event's current invocation list, which is null when nobody has
                    // subscribed.
                    del = OnBeforeEMailUpload;
                    break;

                // OnDummy ends up here, so it is logged as unsupported and maps to null.
                default:
                    Log.Error(string.Format("not supported notification: {0}", notification));
                    break;
            }

            return del;
        }
    }
}
