using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using weldaVo.iwCommands;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The servers the client knows, in the order they were added.
    /// </summary>
    public class WWeldaVoServers : IWWeldaVoServers
    {
        private readonly List<IWWeldaVoServer> _servers = new List<IWWeldaVoServer>();

        public int Count => _servers.Count;

        public void Add(IWWeldaVoServer server) => _servers.Add(server);

        public void Remove(IWWeldaVoServer server) => _servers.Remove(server);

        public IEnumerator GetEnumerator() => _servers.GetEnumerator();
    }

    /// <summary>
    /// The process's server manager: the known servers, the preferred one, the client options,
    /// and the user configuration file they are saved in.
    /// </summary>
    public class WServerMgr : IWServerMgr
    {
        private static readonly Lazy<WServerMgr> _instance = new Lazy<WServerMgr>(() => new WServerMgr());
        private IWWeldaVoServer _preferredServer;

        public static WServerMgr Instance => _instance.Value;

        public static WServerMgr InstanceEx => _instance.Value;

        /// <summary>
        /// The folder of the user's configuration files.
        /// </summary>
        public static string ConfigFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "weldaVo", "Work", "Configs");

        private WServerMgr()
        {
            UserConfigureFile = Path.Combine(ConfigFolder, "user_config.xml");
            Options = WOptionsManager.Load(Path.Combine(ConfigFolder, "imWorkOptions.xml"));
            IWWeldaVoServer preferred = null;
            AllServers = WUserConfigureFile.CreateInstance(UserConfigureFile).Load(ref preferred) as WWeldaVoServers ?? new WWeldaVoServers();
            _preferredServer = preferred;
        }

        public string UserConfigureFile { get; }

        public IWOptions Options { get; }

        public WWeldaVoServers AllServers { get; }

        /// <summary>
        /// The server commands use when none is named; setting it adds it to the known servers.
        /// </summary>
        public IWWeldaVoServer PreferredServer
        {
            get => _preferredServer;
            set
            {
                if (value != null)
                    AddUpdateServer(value);
                _preferredServer = value;
            }
        }

        /// <summary>
        /// Adds the server, or replaces the known server with the same address.
        /// </summary>
        public void AddUpdateServer(IWWeldaVoServer server)
        {
            var known = GetServerByUrl(server?.Url);
            if (known == server || server == null)
                return;
            if (known != null)
            {
                AllServers.Remove(known);
                if (_preferredServer == known)
                    _preferredServer = server;
            }
            AllServers.Add(server);
        }

        /// <summary>
        /// The known server with this display name or address.
        /// </summary>
        public IWWeldaVoServer GetServerByServerName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return AllServers.Cast<IWWeldaVoServer>().FirstOrDefault(s =>
                string.Equals(s.Display_name, name, StringComparison.OrdinalIgnoreCase)) ?? GetServerByUrl(name);
        }

        /// <summary>
        /// The known server the object came from: by its server name, else by the server part of
        /// its internal id ("server:id"), else the logged-in server that holds its library (the
        /// library its id names when it has none of its own); null when none does.
        /// </summary>
        public IWWeldaVoServer GetServer(IWObject wObject)
        {
            if (wObject == null)
                return null;
            IWWeldaVoServer server = GetServerByServerName(wObject.ServerName);
            string internalId = wObject.InternalID;
            if (server == null && !string.IsNullOrEmpty(internalId) && !string.IsNullOrEmpty(wObject.ID)
                && internalId.EndsWith(":" + wObject.ID, StringComparison.OrdinalIgnoreCase))
            {
                server = GetServerByServerName(internalId.Substring(0, internalId.Length - wObject.ID.Length - 1));
            }
            return server ?? GetBestMatchedServer(!string.IsNullOrEmpty(wObject.Database) ? wObject.Database : WObject.FromID(wObject.ID)?.Database, null, out _);
        }

        /// <summary>
        /// The server of the object (by its server name), else the preferred server, logged in
        /// when it is not connected yet. The login is skipped when it would have to ask for a
        /// password while the context items carry weldaVo.UnitTest. Null when no server is known.
        /// </summary>
        public IWWeldaVoServer Connect2DocServerByWObject(IWObject wObject, IWContextItems contextItems)
        {
            IWWeldaVoServer server = wObject?.Server ?? PreferredServer;
            if (server == null)
            {
                Log.Warn($"no server for {wObject?.ID} ({wObject?.ServerName})");
                return null;
            }
            if (!server.Connected)
            {
                bool noDialogs = contextItems?.ObjectByName("weldaVo.UnitTest") != null;
                if (noDialogs && string.IsNullOrEmpty(server.RestService?.Password))
                    Log.Warn($"{server.Display_name} is not connected and may not ask for a login");
                else if (server.AutoLogin(out int status, out string statusText) != 0)
                    Log.Warn($"login to {server.Display_name} failed: {status} {statusText}");
            }
            return server;
        }

        /// <summary>
        /// The document's server, connected as Connect2DocServerByWObject does it.
        /// </summary>
        public IWWeldaVoServer Connect2DocServer(IWDocument wDoc, IWContextItems contextItems = null)
        {
            return Connect2DocServerByWObject(wDoc, contextItems);
        }

        /// <summary>
        /// The known server named serverName (by display name, domain or address) that holds the
        /// library, else any logged-in server that holds it. Only a logged-in server can list its
        /// libraries, so a named server that is not logged in comes last, taken on its name alone.
        /// </summary>
        public IWWeldaVoServer GetBestMatchedServer(string database, string serverName, out bool isAlreadySignedIn)
        {
            bool Named(IWWeldaVoServer s) => !string.IsNullOrEmpty(serverName) &&
                new[] { s.Display_name, s.Domain, s.Url }.Contains(serverName.Trim(), StringComparer.OrdinalIgnoreCase);
            bool Holds(IWWeldaVoServer s) => s.Connected && s.Databases.Contains(database, StringComparer.OrdinalIgnoreCase);

            var servers = string.IsNullOrEmpty(database) ? new List<IWWeldaVoServer>() : AllServers.Cast<IWWeldaVoServer>().ToList();
            var server = servers.FirstOrDefault(s => Named(s) && Holds(s)) ?? servers.FirstOrDefault(Holds)
                ?? servers.FirstOrDefault(s => Named(s) && !s.Connected);
            isAlreadySignedIn = server != null && server.Connected;
            Log.Debug($"best match for {database} on {serverName}: {server?.Display_name}");
            return server;
        }

        /// <summary>
        /// The server of the object id: the one the id's object names (GetServer), else the
        /// logged-in server that holds the id's library; null when none does.
        /// </summary>
        public IWWeldaVoServer GetServerByID(string id)
        {
            IWObject wObject = WObject.FromID(id);
            return GetServer(wObject) ?? (wObject == null ? null : GetBestMatchedServer(wObject.Database, null, out _));
        }

        public IWWeldaVoServer GetServerByUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            url = url.Trim().TrimEnd('/');
            return AllServers.Cast<IWWeldaVoServer>().FirstOrDefault(s =>
                string.Equals(s.Url, url, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.RestHostUrl, url, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The server of the address whose session has this token; failing that, the server of
        /// the address.
        /// </summary>
        public IWWeldaVoServer GetServerByUrlnToken(string url, object token)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            string address = url.Trim().TrimEnd('/');
            bool Under(string root) => !string.IsNullOrEmpty(root) && address.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            var servers = AllServers.Cast<IWWeldaVoServer>().Where(s => Under(s.RestHostUrl) || Under(s.Url)).ToList();
            return servers.FirstOrDefault(s => token != null && Equals(s.Token?.ToString(), token.ToString()))
                ?? servers.FirstOrDefault();
        }

        /// <summary>
        /// Connects to the named server (the preferred one when no name is given) through
        /// WSnapConnectCmd: 0 when connected, with the server in server; 1 when the login form
        /// was closed; -1 otherwise.
        /// </summary>
        public long SnapConnect(string serverName, ref IWWeldaVoServer server, IWContextItems contextItems)
        {
            var cmd = new WSnapConnectCmd { ContextItems = contextItems ?? new WContextItems(), weldaVoServer = server };
            if (!string.IsNullOrEmpty(serverName))
                cmd.ContextItems.Add("weldaVo.Selected.ServerName", serverName);
            cmd.Execute();
            server = cmd.weldaVoServer;
            if (server != null && server.IsConnected == IWEnumConnectionMode.iwConnectionModeActive)
                return 0;
            return server?.LoginCanceled == true ? 1 : -1;
        }
    }
}
