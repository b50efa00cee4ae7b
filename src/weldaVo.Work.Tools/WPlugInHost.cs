using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using weldaVo.Utilities;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// Notification delivered to plug-ins before an e-mail is uploaded.
    /// </summary>
    public delegate void WEMailUploadNotificationHandler(object sender, EventArgs e);

    /// <summary>
    /// The plug-in host of the client side ("wcs").
    /// </summary>
    public interface IWCSPlugInHost
    {
        bool LoadPlugIns();
    }

    /// <summary>
    /// The notifications a "wcs" plug-in can subscribe to.
    /// </summary>
    public interface IWCSPlugInHostNotifications
    {
        event WEMailUploadNotificationHandler OnBeforeEMailUpload;
    }

    /// <summary>
    /// Loads the plug-ins of one kind and delivers actions and notifications to them. The plug-ins
    /// of a kind are registered under HKCU\Software\weldaVo\Work\PlugIns\{kind}: each value is the
    /// path of an assembly, and each public class in it whose constructor takes an interface this
    /// host implements is created with the host, so that it can subscribe to the host's events.
    /// A derived host maps its action and notification kinds to the delegates of those events.
    /// </summary>
    public abstract class WPlugInHost
    {
        public const string PlugInsKey = @"Software\weldaVo\Work\PlugIns";

        private readonly List<object> _plugIns = new List<object>();

        /// <summary>
        /// The actions the forms deliver to their plug-ins: the save form (Initialize, PreOK,
        /// PostOK, Cancel), the open form and the new-version form.
        /// </summary>
        public enum SupportedActions
        {
            Initialize,
            PreOK,
            PostOK,
            Cancel,
            OnBeforeInitializeOpenForm,
            OnBeforeOpenFormOK,
            OnOpenFormOK,
            OnCancelOpenForm,
            WBPF_AUTOMATION_ACTION_NEW_VERSION_INIT,
            WBPF_AUTOMATION_ACTION_NEW_VERSION_PREOK,
            WBPF_AUTOMATION_ACTION_NEW_VERSION_POSTOK,
            WBPF_AUTOMATION_ACTION_NEW_VERSION_CANCEL,
        }

        /// <summary>
        /// The notifications the commands send to the plug-ins: a document's profile or file was
        /// saved anew (the properties dialog).
        /// </summary>
        public enum SupportedNotifications
        {
            swDocumentFileSaveAs,
        }

        /// <summary>
        /// The plug-in host of this process: the one created last; null while none was created.
        /// </summary>
        public static WPlugInHost ThisHost { get; private set; }

        protected WPlugInHost()
        {
            ThisHost = this;
        }

        public abstract bool LoadPlugIns();

        /// <summary>
        /// Creates the plug-ins of the kind; true when at least one was loaded.
        /// </summary>
        public bool LoadPlugIns(string kind)
        {
            Log.TraceEnter(kind);
            using (var key = Registry.CurrentUser.OpenSubKey(PlugInsKey + "\\" + kind))
            {
                foreach (var name in key?.GetValueNames() ?? new string[0])
                {
                    try
                    {
                        var assembly = Assembly.LoadFrom(key.GetValue(name).ToString());
                        foreach (var type in assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract))
                        {
                            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1
                                && c.GetParameters()[0].ParameterType.IsInterface
                                && c.GetParameters()[0].ParameterType.IsInstanceOfType(this));
                            if (ctor != null)
                            {
                                _plugIns.Add(ctor.Invoke(new object[] { this }));
                                Log.Info($"loaded {kind} plug-in {type.FullName} ({name})");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.PublishException(ExceptionType.ThirdParty, ex, $"cannot load {kind} plug-in {name}");
                    }
                }
            }
            Log.TraceExit($"count: {_plugIns.Count}");
            return _plugIns.Count > 0;
        }

        /// <summary>
        /// Delivers an action to the plug-ins subscribed to it.
        /// </summary>
        public void OnAction(object action, object args = null)
        {
            MapToActionDelegate(action)?.DynamicInvoke(this, args ?? EventArgs.Empty);
        }

        /// <summary>
        /// Delivers a notification to the plug-ins subscribed to it.
        /// </summary>
        public void OnNotify(object notification, object args = null)
        {
            MapToNotificationDelegate(notification)?.DynamicInvoke(this, args ?? EventArgs.Empty);
        }

        protected abstract MulticastDelegate MapToActionDelegate(object actionEnum);

        /// <summary>
        /// The general host has no notifications of its own.
        /// </summary>
        protected virtual MulticastDelegate MapToNotificationDelegate(object notificationEnum)
        {
            Log.Error(string.Format("not supported notification: {0}", notificationEnum));
            return null;
        }
    }
}
