using System;
using System.IO;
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
            byte[] content = ZipPackage.ReadEntry(_package, path);
            if (content == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = System.Web.MimeMapping.GetMimeMapping(path);
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
        }

        /// <summary>
        /// Reads one entry of a zip file: its central directory names the entry, stored or
        /// deflated.
        /// </summary>
        private static class ZipPackage
        {
            private const uint EndOfDirectory = 0x06054b50;
            private const uint DirectoryEntry = 0x02014b50;
            private const uint LocalHeader = 0x04034b50;

            /// <summary>
            /// The content of the entry of that path ("a/b.html", compared without case); null when
            /// the zip has none.
            /// </summary>
            public static byte[] ReadEntry(string zipFile, string path)
            {
                using (var stream = File.OpenRead(zipFile))
                using (var reader = new BinaryReader(stream))
                {
                    long end = FindEndOfDirectory(reader);
                    if (end < 0)
                    {
                        return null;
                    }
                    stream.Position = end + 10;
                    int entries = reader.ReadUInt16();
                    reader.ReadUInt32();
                    stream.Position = reader.ReadUInt32();
                    for (int i = 0; i < entries && reader.ReadUInt32() == DirectoryEntry; i++)
                    {
                        stream.Position += 6;
                        int method = reader.ReadUInt16();
                        stream.Position += 8;
                        int compressedSize = (int)reader.ReadUInt32();
                        int size = (int)reader.ReadUInt32();
                        int nameLength = reader.ReadUInt16();
                        int extraLength = reader.ReadUInt16();
                        int commentLength = reader.ReadUInt16();
                        stream.Position += 8;
                        long localHeader = reader.ReadUInt32();
                        string name = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
                        stream.Position += extraLength + commentLength;
                        if (string.Equals(name, path, StringComparison.OrdinalIgnoreCase))
                        {
                            return ReadContent(reader, localHeader, method, compressedSize, size);
                        }
                    }
                    return null;
                }
            }

            private static long FindEndOfDirectory(BinaryReader reader)
            {
                Stream stream = reader.BaseStream;
                for (long position = stream.Length - 22; position >= Math.Max(0, stream.Length - 22 - ushort.MaxValue); position--)
                {
                    stream.Position = position;
                    if (reader.ReadUInt32() == EndOfDirectory)
                    {
                        return position;
                    }
                }
                return -1;
            }

            private static byte[] ReadContent(BinaryReader reader, long localHeader, int method, int compressedSize, int size)
            {
                Stream stream = reader.BaseStream;
                stream.Position = localHeader;
                if (reader.ReadUInt32() != LocalHeader)
                {
                    return null;
                }
                stream.Position = localHeader + 26;
                int nameLength = reader.ReadUInt16();
                int extraLength = reader.ReadUInt16();
                stream.Position += nameLength + extraLength;
                byte[] compressed = reader.ReadBytes(compressedSize);
                if (method == 0)
                {
                    return compressed;
                }
                if (method != 8)
                {
                    Log.Warn($"zip compression method {method} is not supported");
                    return null;
                }
                var content = new byte[size];
                using (var inflater = new System.IO.Compression.DeflateStream(new MemoryStream(compressed), System.IO.Compression.CompressionMode.Decompress))
                {
                    int read = 0;
                    while (read < size)
                    {
                        int n = inflater.Read(content, read, size - read);
                        if (n == 0)
                        {
                            break;
                        }
                        read += n;
                    }
                }
                return content;
            }
        }
    }
}
