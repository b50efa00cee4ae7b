/*
 * Watches every URL request the embedded browser makes and logs it. A request to an OAuth
 * authorize endpoint that has no auth_nonce is passed to a COM object created from a fixed CLSID.
 * That object gets the request URL, an app cookie and the current process id, and its non-empty
 * result replaces the request URL.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using DotNetBrowser;
using DotNetBrowser.WinForms;
using weldaVo.Utilities;
using Com.weldaVo.iwSingleton;

namespace iwForms
{
    public class WDotNetBrowserNetworkDelegate : WinFormsDefaultNetworkDelegate
    {
        public WDotNetBrowserNetworkDelegate(Control value) : base(value)
        {
        }

        
        public override void OnBeforeURLRequest(BeforeURLRequestParams parameters)
        {
            var port = String.Empty;

            Log.Info("OnBeforeURLRequest: " + parameters.Url);
            
            // The match ignores case, and any URL that already contains auth_nonce passes through
            // unchanged.
            if (parameters.Url.ToLowerInvariant().Contains("login/oauth2/authorize?") &&
                !parameters.Url.ToLowerInvariant().Contains("auth_nonce"))
            {
                Log.Info("WebExtension auth redirect to: " + parameters.Url);
                
                try
                {
                    var type = IWorkType.GetTypeFromCLSID(new Guid("3A7594F9-B632-4F89-9F5F-0307CD8307F9"));
                    var obj = IWorkActivator.CreateInstance(type);
                    var auth = obj as IWebExtensionAuth;

                    auth.RequestUrl = parameters.Url;
                    auth.AppCookie = MiscUtility.RestoreString("CAC805DAF7F41F09D2A4FC4AEDB088B8");
                    var processId = Process.GetCurrentProcess().Id;
                    port = auth.Execute(processId);

                    // Despite the variable's name, the result is used as the new URL; a null or
                    // empty result leaves the request as it was.
                    if (!string.IsNullOrEmpty(port))
                    {
                        parameters.SetUrl(port);
                    }
                }
                catch(Exception)
                {
                    weldaVo.Utilities.Log.Info("Failed to create WebExtensionAuth class");
                }
            }
        }
    }
}
