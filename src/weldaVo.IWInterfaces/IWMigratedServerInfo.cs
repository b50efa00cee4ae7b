using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface of IWMigratedServerInfo.
    /// </summary>
    public interface IWMigratedServerInfo
    {
        /// <summary>
        /// Gets the URL of the server which to be migrated.
        /// It comes from "Url" in registry.
        /// (This is the url with scheme for ZND version, but there is no scheme for ND version).
        /// </summary>
        string FromServerUrl { get; }

        /// <summary>
        /// Gets the name of the server which to be migrated.
        /// Some name is may empty.
        /// Now this is only used for trial and silent install/uninstall.
        /// It comes from "url_name" in registry.
        /// </summary>
        string FromServerName { get; }

        /// <summary>
        /// Gets the XML key of the server which to be migrated.
        /// This is a "key" for "recent_options.xml" file.
        /// It comes from "server_name" in registry.
        /// </summary>
        string FromServerXmlKey { get; }

        /// <summary>
        /// Gets the URL of the new server.
        /// </summary>
        string ToServerUrl { get; }

        /// <summary>
        /// Gets the name of the new server.
        /// </summary>
        string ToServerName { get; }

        /// <summary>
        /// Gets the XML key of the new server.
        /// This is a "key" for "recent_options.xml" file.
        /// </summary>
        string ToServerXmlKey { get; }

        /// <summary>
        /// Identifies whether the specified URL is the URL of server to be migrated.
        /// </summary>
        /// <param name="serverUrl">
        /// The retrieved server URL from any places.
        /// The URL can be full LAE URL, or FQDN URL, or "http://FQDN/LAE[8251]Config" format.
        /// </param>
        bool IsMigratedUrl(string serverUrl);

        /// <summary>
        /// Identifies whether the specified name is the name of server to be migrated.
        /// </summary>
        /// <param name="serverName">
        /// Any name which is not user-edited.
        /// It can be from API, or recent_options.xml file, or "url_name" in registry.
        /// </param>
        bool IsMigratedName(string serverName);

        /// <summary>
        /// Identifies whether the specified XML key is the XML key of server to be migrated.
        /// </summary>
        /// <param name="serverXmlKey">
        /// String in recent_options.xml file.
        /// The "key" for "recent_options.xml" file.
        /// It comes from "server_name" in registry.
        /// Now this is only used for silent install.
        /// </param>
        bool IsMigratedXmlKey(string serverXmlKey);
    }
}
