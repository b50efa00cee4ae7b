/*
 * Reads the command line to pick token acquisition or account removal, builds the shared MSAL
 * public client with its file cache hooks, and hands the request to MainWindow. MainWindow does
 * the work and leaves its outcome in ResultData. On exit, App_Exit turns that outcome into the
 * process exit code, and a successful acquisition also prints a one-line JSON object to standard
 * output. State passes through static properties, so App_Startup must set Client and
 * RequestToExecute before MainWindow's constructor runs.
 */
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace MsGraphAuthenticator
{
    /// <summary>
    /// Which operation the process runs; any unrecognised command maps to InvalidRequest.
    /// </summary>
    public enum Request
    {
        InvalidRequest,
        AcquireToken,
        DeleteAccount
    }

    public partial class App : Application
    {
        public static Request RequestToExecute { get; set; }
        public static bool CanChangeMail { get; set; }
        public static IPublicClientApplication Client { get; private set; }
        /// <summary>
        /// Set by MainWindow just before it closes; App_Exit treats null as failure and reports
        /// GenericErrorCode.
        /// </summary>
        public static MsGraphResultData ResultData { get; set; }

        public void App_Startup(object sender, StartupEventArgs e)
        {
            GetLanguageFromRegistry();

            string command = e.Args[0];
            string identity = e.Args[1];
            // Tenant and scope are read only when at least four arguments are given; with exactly
            // three, both stay null and the third argument is ignored.
            string tenant = (e.Args.Length >= 4) ? e.Args[2] : null;
            string scope = (e.Args.Length >= 4) ? e.Args[3] : null;

            switch (command)
            {
                case "auth":
                case "auth_noprompt":
                    RequestToExecute = Request.AcquireToken;
                    // "auth" lets the user sign in as any account, while "auth_noprompt" makes
                    // MainWindow reject an account other than identity.
                    CanChangeMail = command != "auth_noprompt";
                    // The second WithAuthority argument turns off authority validation for the
                    // given tenant.
                    Client = PublicClientApplicationBuilder
                        .Create(WelvitorMsGraph.ClientId)
                        .WithAuthority(tenant, false)
                        .WithClientVersion(WelvitorVersion.STRING)
                        .Build();
                    // The cache hooks must be attached before MainWindow looks up accounts, or the
                    // accounts stored on disk would not be seen.
                    SetupCache(Client);
                    break;

                case "remove":
                    RequestToExecute = Request.DeleteAccount;
                    CanChangeMail = false;
                    // No authority is set here, so the library's default authority applies;
                    // removal only touches the local cache.
                    Client = PublicClientApplicationBuilder
                        .Create(WelvitorMsGraph.ClientId)
                        .WithClientVersion(WelvitorVersion.STRING)
                        .Build();
                    SetupCache(Client);
                    break;

                default:
                    RequestToExecute = Request.InvalidRequest;
                    break;
            }

            // MainWindow starts the request from its constructor and closes at once for
            // InvalidRequest.
            this.MainWindow = new MainWindow(RequestToExecute, identity, scope, CanChangeMail);
        }

        private void GetLanguageFromRegistry()
        {
            // The key path includes the major version, so MAJOR 13 reads the settings key under
            // Pro\13.
            string AppRegistryKey = String.Format("SOFTWARE\\Welvitor\\Pro\\{0}\\settings", WelvitorVersion.MAJOR);
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(AppRegistryKey);
            if (registryKey != null)
            {
                var language = (string)registryKey.GetValue("installlanguage");
                // Only a five-character name such as "en-US" becomes the UI culture; otherwise the
                // system UI culture stays.
                if (!string.IsNullOrEmpty(language) && language.Length == 5)
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
                }
            }
        }

        private void SetupCache(IPublicClientApplication client)
        {
            ITokenCache userTokenCache = client.UserTokenCache;
            // Read loads the encrypted file into the cache before each access, and Write saves the
            // cache back after it.
            userTokenCache.SetBeforeAccess(TokenCache.Read);
            userTokenCache.SetAfterAccess(TokenCache.Write);
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            bool acquireToken_Success = (ResultData != null && ResultData.ResultCode == WelvitorMsGraph.SuccessCode);

            switch (RequestToExecute)
            {
                case Request.AcquireToken:
                    // A success code alone is not enough here; both the token and the username
                    // must also be present.
                    acquireToken_Success = acquireToken_Success && (ResultData.Token != null && ResultData.Username != null);
                    if (acquireToken_Success)
                    {
                        JObject output = new JObject(
                            new JProperty("user", ResultData.Username),
                            new JProperty("token", ResultData.Token));
                        // Formatting.None keeps the output to one line, e.g.
                        // {"user":"name","token":"value"}.
                        Console.WriteLine(output.ToString(Formatting.None));
                        e.ApplicationExitCode = ResultData.ResultCode;
                    }
                    else
                    {
                        e.ApplicationExitCode = (ResultData != null) ? ResultData.ResultCode : WelvitorMsGraph.GenericErrorCode;
                    }
                    break;

                case Request.DeleteAccount:
                    e.ApplicationExitCode = (ResultData != null) ? ResultData.ResultCode : WelvitorMsGraph.GenericErrorCode;
                    break;

                default:
                    e.ApplicationExitCode = WelvitorMsGraph.GenericErrorCode;
                    break;
            }
        }
    }
}
