// A stand-in for the DotNetBrowser renderer, written for this project: context, services and global
// preferences as plain objects that keep what is set in them (nothing is written to disk).
using System;
using System.Collections.Generic;
using System.IO;
using DotNetBrowser.Protocols;

namespace DotNetBrowser
{
    public enum StorageType
    {
        /// <summary>
        /// Only in-memory storage exists in this stub; the library also offers DISK.
        /// </summary>
        MEMORY,
    }

    public class BrowserContextParams
    {
        public BrowserContextParams(string dataDir) { DataDir = dataDir; }
        internal string DataDir { get; }
        public StorageType StorageType { get; set; }
        public string AcceptLanguage { get; set; }
    }

    /// <summary>Shared by the browsers created from it, with their cookies.</summary>
    public class BrowserContext
    {
        public BrowserContext(BrowserContextParams parameters)
        {
            Params = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        internal BrowserContextParams Params { get; }
        public NetworkService NetworkService { get; } = new NetworkService();
        public ProtocolService ProtocolService { get; } = new ProtocolService();
        public SpellCheckerService SpellCheckerService { get; } = new SpellCheckerService();
        internal CookieStorage Cookies { get; } = new CookieStorage();
    }

    public class NetworkService
    {
        public NetworkDelegate NetworkDelegate { get; set; }
    }

    public interface NetworkDelegate
    {
        void OnBeforeURLRequest(BeforeURLRequestParams parameters);
    }

    public class BeforeURLRequestParams
    {
        public BeforeURLRequestParams(string url) { Url = url; }
        public string Url { get; private set; }
        public void SetUrl(string url) { Url = url; }
    }

    public class ProtocolService
    {
        private readonly Dictionary<string, IProtocolHandler> _handlers = new Dictionary<string, IProtocolHandler>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The handler is stored but never called here; the library passes requests with that
        /// scheme to it.
        /// </summary>
        public void Register(string scheme, IProtocolHandler handler)
        {
            lock (_handlers) _handlers[scheme] = handler;
        }
    }

    public class SpellCheckerService
    {
        public bool Enabled { get; set; } = true;
    }

    public static class BrowserPreferences
    {
        private static string _chromiumDir;
        private static string[] _switches = new string[0];

        /// <summary>
        /// The folder and switches are only kept; no Chromium starts in this stub, so they change
        /// nothing.
        /// </summary>
        public static void SetChromiumDir(string dir) { _chromiumDir = dir; }

        public static void SetChromiumSwitches(params string[] switches) { _switches = switches ?? new string[0]; }

        public static string GetDefaultDataDir() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DotNetBrowser");
    }

    public class LoggerProvider
    {
        public static LoggerProvider Instance { get; } = new LoggerProvider();
        public bool LoggingEnabled { get; set; }
        public bool FileLoggingEnabled { get; set; }
        public bool ConsoleLoggingEnabled { get; set; }
        public string OutputFile { get; set; }
    }
}
