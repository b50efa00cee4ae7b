using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The user configuration file: the servers the user logged in to and the preferred one, as
    /// &lt;servers preferred="url"&gt;&lt;server url="..." user="..."/&gt;&lt;/servers&gt;.
    /// Passwords and tokens are not saved.
    /// </summary>
    public class WUserConfigureFile : IWUserConfigureFile
    {
        private readonly string _fileName;

        private WUserConfigureFile(string fileName)
        {
            _fileName = fileName;
        }

        public event EventHandler<RefreshServerInstanceEventArgs> RefreshServerInstance;

        public static IWUserConfigureFile CreateInstance(string fileName) => new WUserConfigureFile(fileName);

        /// <summary>
        /// A missing file gives an empty list and leaves preferredServer as passed in. A malformed
        /// file is logged, and the servers read before the failure are still returned.
        /// </summary>
        public IWWeldaVoServers Load(ref IWWeldaVoServer preferredServer)
        {
            var servers = new WWeldaVoServers();
            if (!File.Exists(_fileName))
                return servers;
            try
            {
                var root = XDocument.Load(_fileName).Root;
                foreach (var element in root.Elements("server"))
                {
                    IWWeldaVoServer server = WWeldaVoServer.Create(null);
                    server.Url = (string)element.Attribute("url");
                    server.RestService.LoginUser = (string)element.Attribute("user");
                    var args = new RefreshServerInstanceEventArgs { In = server };
                    // A handler may swap the server built here for another instance through
                    // args.Out; a null Out keeps this one.
                    RefreshServerInstance?.Invoke(this, args);
                    server = args.Out ?? server;
                    servers.Add(server);
                    // This test uses the Url of the server that was kept. If several entries share
                    // the preferred url, the last one read wins.
                    if (server.Url == (string)root.Attribute("preferred"))
                        preferredServer = server;
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, "cannot read " + _fileName);
            }
            return servers;
        }

        /// <summary>
        /// Adds or updates the server and makes it the preferred one.
        /// </summary>
        public void Save(IWWeldaVoServer server)
        {
            // Nothing here catches, so a malformed existing file makes XDocument.Load throw and
            // nothing is written.
            var doc = File.Exists(_fileName) ? XDocument.Load(_fileName) : new XDocument(new XElement("servers"));
            var element = doc.Root.Elements("server").FirstOrDefault(e => (string)e.Attribute("url") == server.Url);
            if (element == null)
                doc.Root.Add(element = new XElement("server", new XAttribute("url", server.Url)));
            // A null RestService or LoginUser removes the user attribute, because
            // SetAttributeValue with null deletes it.
            element.SetAttributeValue("user", server.RestService?.LoginUser);
            doc.Root.SetAttributeValue("preferred", server.Url);
            // The folder may not exist before the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            doc.Save(_fileName);
        }
    }
}
