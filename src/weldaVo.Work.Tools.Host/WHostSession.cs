using System;
using System.Linq;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.Work.Tools.Host
{
    /// <summary>
    /// The host's session with one document server, through the project's own server objects:
    /// the server becomes the server manager's preferred server.
    /// </summary>
    public class WHostSession : IWHostSession2, IWWebAppVersionRequester, IWUserRequester, IWLogoffRequester,
        IWPickerServerList, IWSessionCache, IWWeldaVoWorkConnector
    {
        private bool _running;

        public WHostSession(string serverUrl, string user, string password)
        {
            var server = WWeldaVoServer.Create(null);
            server.Url = serverUrl;
            server.RestService.LoginUser = user;
            server.RestService.Password = password;
            WServerMgr.Instance.PreferredServer = server;
            Server = server;
            CurrentSession = this;
        }

        public IWWeldaVoServer Server { get; }

        /// <summary>
        /// Logs on when the password is known; false with LastError when the server refuses.
        /// </summary>
        public bool Logon()
        {
            if (string.IsNullOrEmpty(Server.RestService.Password))
                return false;
            if (Server.AutoLogin(out int status, out string text) == 0)
                return true;
            LastError = $"logon failed ({status}): {text}";
            return false;
        }

        public string UserEmail { get; private set; }

        public bool IsServerReachable => Server.IsReachable;

        public IWWeldaVoWorkConnector WorkConnector => this;

        public string WebUrlPrefix => Server.Url + "/work";

        public string LastError { get; private set; }

        /// <summary>
        /// The REST API version the server offers, such as 2.0 for "v2".
        /// </summary>
        public Version GetVersionInfo()
        {
            var answer = new WHttpRequest("GET").Send(Server.RestHostUrl);
            var name = (string)Newtonsoft.Json.Linq.JObject.Parse(answer).SelectToken("data.versions[0].name");
            return new Version(int.Parse(name.TrimStart('v')), 0);
        }

        public string GetLoginUserId() => Server.LoginUserID;

        /// <summary>
        /// Logs off every known server through the logout command; 0 on success.
        /// </summary>
        int IWLogoffRequester.Execute()
        {
            try
            {
                new iwCommands.WLogoutCmd().Execute();
                return 0;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return -1;
            }
        }

        public IWHostSession[] Sessions => new IWHostSession[] { this };

        public IWHostSession CurrentSession { get; set; }

        public int Start()
        {
            _running = true;
            return 0;
        }

        public int Terminate()
        {
            _running = false;
            return ((IWLogoffRequester)this).Execute();
        }

        public int IsRunning() => _running ? 1 : 0;

        public void OpenDocumentFromLink(string link) => Open(link, IWEnumAttemptFileOperation.mimOpen);

        public void OpenDocumentProtectedFromLink(string link) => Open(link, IWEnumAttemptFileOperation.IW_EAFO_OPEN_PROTECTED);

        public void OpenDocumentReadonlyFromLink(string link) => Open(link, IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY);

        /// <summary>
        /// Opens the document the link names (an iwl: link, "lib=...&amp;&amp;num=...&amp;&amp;ver=...",
        /// or a web link ending in /link/d/{id}) with WFileOpenCmd and prints what it returned;
        /// LastError tells when the link names no document or the open failed.
        /// </summary>
        private void Open(string link, IWEnumAttemptFileOperation operation)
        {
            LastError = null;
            var iwl = Regex.Match(link ?? "", @"lib=([^&]+)&&num=(\d+)&&ver=(\d+)", RegexOptions.IgnoreCase);
            var web = Regex.Match(link ?? "", @"/link/d/([^/?#]+)$");
            string id = iwl.Success ? $"{iwl.Groups[1].Value}!{iwl.Groups[2].Value}.{iwl.Groups[3].Value}"
                : web.Success ? Uri.UnescapeDataString(web.Groups[1].Value) : null;
            if (id == null)
            {
                LastError = $"{link}: not a document link";
                Console.WriteLine(LastError);
                return;
            }
            var items = new WContextItems { { "weldaVo.SelectedWObject", id } };
            WorkToolsHost.SelectDocument(items, Server);
            var command = new iwCommands.WFileOpenCmd { ContextItems = items, FileOperation = operation };
            if (WorkToolsHost.Run(command) != 0)
                LastError = $"{link}: not opened";
        }

        /// <summary>
        /// Saves the local file back to its document and gives up its checkout
        /// (WFileSavenSyncCmd), printing how it ended as the start prints a command; LastError
        /// tells why it did not.
        /// </summary>
        public void SavenSyncFromFile(string filePath)
        {
            var command = new iwCommands.WFileSavenSyncCmd { ContextItems = new WContextItems() };
            command.ContextItems.Add("weldaVo.Local.FileFullName", filePath);
            long result = WorkToolsHost.Run(command);
            LastError = result == 0 ? null : $"save and sync of {filePath}: {result}";
        }

        public void Dispose()
        {
            if (_running)
                Terminate();
        }
    }
}
