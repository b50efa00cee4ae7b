using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using weldaVo.Work.Tools.Host;

namespace Work.Tests
{
    /// <summary>
    /// The document server stand-in on a free loopback port, with two users, the library ACTIVE
    /// holding three documents, and a second library.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "work-standin-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        private readonly WorkServer.Server _server;

        public StandIn()
        {
            var docs = Directory.CreateDirectory(Path.Combine(Data, "libraries", "ACTIVE", "documents")).FullName;
            Directory.CreateDirectory(Path.Combine(Data, "libraries", "ARCHIVE"));
            File.WriteAllText(Path.Combine(Data, "users.txt"), "ann secret Ann Smith\nbob hunter2 Bob Jones\n");
            File.WriteAllText(Path.Combine(docs, "12.1.json"), "{\"name\":\"Memo to staff\",\"comment\":\"first\",\"custom3\":\"C1\"}");
            File.WriteAllText(Path.Combine(docs, "12.2.json"), "{\"name\":\"Memo to staff\",\"comment\":\"revised\",\"custom3\":\"C1\"}");
            File.WriteAllText(Path.Combine(docs, "3.1.json"), "{\"name\":\"Lease\",\"custom3\":\"C2\"}");
            // Ann's lists: Agenda (edited yesterday, checked out by her), a workspace, a folder in it.
            string yesterday = "\"edit_date\":\"" + DateTime.UtcNow.AddDays(-1).ToString("o") + "\"";
            File.WriteAllText(Path.Combine(docs, "7.1.json"), "{\"name\":\"Agenda\",\"is_checked_out\":true,\"in_use_by\":\"ann\"," + yesterday + "}");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Data, "libraries", "ACTIVE", "workspaces")).FullName, "20.json"), "{\"name\":\"Smith v Jones\"," + yesterday + "}");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Data, "libraries", "ACTIVE", "folders")).FullName, "30.json"), "{\"name\":\"Pleadings\",\"workspace_id\":\"ACTIVE!20\"," + yesterday + "}");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Data, "matters")).FullName, "ann.txt"), "ACTIVE!20\n");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Data, "favorites")).FullName, "ann.txt"), "ACTIVE!7.1\nACTIVE!30\n");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            _server = new WorkServer.Server(port, Data);
            _server.Start();
        }

        /// <summary>
        /// A host session logged on as ann, as the start makes one.
        /// </summary>
        public WHostSession Session(string password = "secret")
        {
            var session = new WHostSession(Url, "ann", password);
            session.Logon();
            return session;
        }

        /// <summary>
        /// The start as a program of its own, logged on as ann, its output read by the caller.
        /// </summary>
        public ProcessStartInfo HostProcess(params string[] args) =>
            new ProcessStartInfo("mono", $"\"{new Uri(typeof(WorkToolsHost).Assembly.CodeBase).LocalPath}\" --server {Url} --user ann --password secret " + string.Join(" ", args))
            { UseShellExecute = false, RedirectStandardOutput = true };

        public void Stop() => _server.Stop();

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(Data, true);
        }
    }
}
