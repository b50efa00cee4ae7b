using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// A server as a picker form knows it: the address the form loads its page from, the session
    /// token, and the user and customer the page works for.
    /// </summary>
    public class WFormServer : IWFormServerEx
    {
        public string Url { get; set; }

        public object Token { get; set; }

        public string LoginUserId { get; set; }

        public string CustomerId { get; set; }

        public string WebUrlPrefix { get; set; }
    }

    /// <summary>
    /// The servers a picker form can switch between, each under its display name ("host:port"),
    /// in the order they were added.
    /// </summary>
    public class WFormServerList : IWFormServerList
    {
        private readonly List<KeyValuePair<string, IWFormServer>> _servers = new List<KeyValuePair<string, IWFormServer>>();

        public string[] servers => _servers.Select(s => s.Key).ToArray();

        public string current_server { get; set; }

        public void Add(string name, IWFormServer server)
        {
            _servers.Add(new KeyValuePair<string, IWFormServer>(name, server));
        }

        public bool TryGetServerByName(string name, IWFormServer defaultServer, out IWFormServer server)
        {
            // The name is compared without case; an address matches its server as well.
            server = _servers.FirstOrDefault(s => string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase)).Value
                ?? _servers.FirstOrDefault(s => string.Equals(s.Value.Url?.TrimEnd('/'), name?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)).Value;
            if (server == null)
            {
                server = defaultServer;
                return false;
            }
            return true;
        }
    }
}
