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
        private readonly string _package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PackageName);
        private readonly IResponseHandler[] _handlers = new IResponseHandler[0];
        private readonly bool _stopWhenHandled;
        private Thread _thread;

        public iwZipHttpServer()
        {
            Start(GetFreePort());
        }

        /// <summary>
        /// Serves on the port given, asking the handlers first; with stopWhenHandled it stops after
        /// the first request a handler answers (a ping). When the port cannot be had (another
        /// program holds it), the failure is logged and the server is not running.
        /// </summary>
        public iwZipHttpServer(IResponseHandler[] handlers, int port, bool stopWhenHandled)
        {
            _handlers = handlers ?? _handlers;
            _stopWhenHandled = stopWhenHandled;
            try
            {
                Start(port);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is SocketException)
            {
                Log.PublishException(ExceptionType.Error, ex, $"port {port}");
            }
        }

        public string baseUrl { get; private set; }

        private void Start(int port)
        {
            baseUrl = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(baseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "iwZipHttpServer" };
            _thread.Start();
            Log.Info($"serving {_package} on {baseUrl}");
        }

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
                bool handled = false;
                try
                {
                    handled = _handlers.Any(handler => handler.Handle(context));
                    if (!handled)
                    {
                        Answer(context);
                    }
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Error, ex, context.Request.Url.AbsolutePath);
                }
                finally
                {
                    context.Response.Close();
                }
                if (handled && _stopWhenHandled)
                {
                    Stop();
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

    /// <summary>
    /// A part of the local server that answers some requests itself, before the package is asked.
    /// </summary>
    public interface IResponseHandler
    {
        /// <summary>
        /// Answers the request and returns true when it is one of its own; false otherwise.
        /// </summary>
        bool Handle(HttpListenerContext context);
    }

    /// <summary>
    /// Answers "/userphoto" with the user's picture: the file ".face" in the user's home folder,
    /// where desktops keep the account picture (404 when there is none).
    /// </summary>
    public class iwUserPhotoHandler : IResponseHandler
    {
        public const string PhotoPath = "/userphoto";

        public static string PhotoFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".face");

        public bool Handle(HttpListenerContext context)
        {
            if (!string.Equals(context.Request.Url.AbsolutePath, PhotoPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (!File.Exists(PhotoFile))
            {
                context.Response.StatusCode = 404;
                return true;
            }
            byte[] photo = File.ReadAllBytes(PhotoFile);
            context.Response.ContentType = photo.Length > 3 && photo[0] == 0x89 && photo[1] == 'P' ? "image/png"
                : photo.Length > 3 && photo[0] == 'G' && photo[1] == 'I' ? "image/gif" : "image/jpeg";
            context.Response.ContentLength64 = photo.Length;
            context.Response.OutputStream.Write(photo, 0, photo.Length);
            return true;
        }
    }
}
