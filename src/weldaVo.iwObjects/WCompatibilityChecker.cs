using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The capabilities of a server's web application, as the server lists them at its API root
    /// ("web_version" and "capabilities", the names of EnumCapability members). The server is asked
    /// once; a server that lists none has none.
    /// </summary>
    public class WCompatibilityChecker : IWCompatibilityChecker
    {
        private readonly IWWeldaVoServer _server;
        private HashSet<EnumCapability> _capabilities;

        public WCompatibilityChecker(IWWeldaVoServer server)
        {
            _server = server;
        }

        public string WebAppVersion { get; private set; }

        public bool IsCapabilityAvailable(EnumCapability capability)
        {
            if (_capabilities == null)
            {
                Read();
            }
            return IsCapabilityAvailableOffline(capability);
        }

        public bool IsCapabilityAvailableOffline(EnumCapability capability)
        {
            return _capabilities != null && _capabilities.Contains(capability);
        }

        private void Read()
        {
            JObject info = _server?.RestService?.GetServerInfo();
            if (info == null)
            {
                // Not answering now; asked again next time.
                return;
            }
            JToken data = info["data"] as JObject ?? info;
            WebAppVersion = (string)data["web_version"];
            _capabilities = new HashSet<EnumCapability>();
            foreach (string name in (data["capabilities"] as JArray)?.Values<string>() ?? Enumerable.Empty<string>())
            {
                if (Enum.TryParse(name, true, out EnumCapability capability))
                {
                    _capabilities.Add(capability);
                }
            }
            Log.Debug($"{_server.Url}: web application {WebAppVersion}, capabilities: {string.Join(", ", _capabilities)}");
        }
    }
}
