using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using weldaVo.Utilities;

namespace iwZipHttpServer
{
    /// <summary>
    /// A local web server the offline dialogs load their pages from.
    /// </summary>
    public interface IHttpServer
    {
        /// <summary>
        /// The address of the server, "http://127.0.0.1:port".
        /// </summary>
        string baseUrl { get; }

        bool IsRunning { get; }

        void Stop();
    }

    /// <summary>
    /// Serves the pages of the web application from its package, the zip file WebApp.zip beside
    /// the program, on a free port of 127.0.0.1: the path of a request is the path of the entry
    /// ("/work/dialogs/file-picker/index.html"). It runs from its creation until Stop.
    /// </summary>
    public class iwZipHttpServer : IHttpServer, IDisposable
    {
        public const string PackageName = "WebApp.zip";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _package;
        private readonly Thread _thread;

        public iwZipHttpServer()
        {
            _package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PackageName);
            int port = GetFreePort();
            baseUrl = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(baseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "iwZipHttpServer" };
            _thread.Start();
            Log.Info($"serving {_package} on {baseUrl}");
        }

        public string baseUrl { get; }

        public bool IsRunning => _listener.IsListening;

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Error, ex, context.Request.Url.AbsolutePath);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            if (path.Length == 0 || path.EndsWith("/"))
            {
                path += "index.html";
            }
            if (!File.Exists(_package))
            {
                context.Response.StatusCode = 404;
                Log.Warn($"{_package} does not exist, {path} not served");
                return;
            }
            using (var zip = ZipFile.OpenRead(_package))
            {
                var entry = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, path, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = System.Web.MimeMapping.GetMimeMapping(path);
                context.Response.ContentLength64 = entry.Length;
                using (var content = entry.Open())
                {
                    content.CopyTo(context.Response.OutputStream);
                }
            }
        }
    }
}
