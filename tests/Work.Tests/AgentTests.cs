/*
 * Exercises the local agent channel and the two commands that use the local server and the Update
 * Manager. A WorkAgent.Agent listens on a pipe name and writes each message it receives as a line
 * into a StringWriter, which Lines polls until enough lines have arrived. A registry value points
 * WAgentCommunicator at a fresh pipe for one test and is removed afterwards. The ping HTTP server
 * command runs on a background task through CommandTests.Run, on a port from FreePort, while the
 * test fetches a page from a zip package placed beside the test binaries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using weldaVo.iwObjects;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// The agent channel (WAgentCommunicator, the WIPC clients, stubs/WorkAgent) and the two
    /// commands that use the local server and the Update Manager.
    /// </summary>
    public class AgentTests
    {
        /// <summary>
        /// Polls up to 50 times, 100 ms apart (about five seconds), then returns whatever lines
        /// exist. It does not fail on timeout, so callers assert the count themselves. With count
        /// 1, the output "x\n" splits into two pieces, which is more than 1, so the wait ends once
        /// one full line has arrived.
        /// </summary>
        private static string[] Lines(StringWriter output, int count)
        {
            for (int i = 0; i < 50 && output.ToString().Split('\n').Length <= count; i++)
                Thread.Sleep(100);
            // RemoveEmptyEntries drops the empty piece after the trailing newline, so only
            // complete lines are returned.
            lock (output) return output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Binding port 0 lets the system choose a free loopback port. The probe is stopped before
        /// returning so that the caller can bind the same port.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The command blocks while it serves, so it runs on a thread-pool task and the test can
        /// send requests meanwhile. The result is the "Execute returned" value, or null when no
        /// such line was printed, because TryGetValue then leaves it null.
        /// </summary>
        private static Task<string> RunPing(int port) => Task.Run(() =>
        {
            // The listening port reaches the command through the CustomProperties.port item. The
            // server address is one that nothing in this test starts.
            CommandTests.Run(out _, "--server", "http://127.0.0.1:1", "--user", "ann", "weldaVo.iwCommands.WPingHttpServerCmd",
                "weldaVo.Command.CustomProperties.port=" + port).TryGetValue("Execute returned", out string result);
            return result;
        });

        [Fact]
        public void UpdaterMessageReachesTheListener()
        {
            // A GUID in "N" format gives each test its own pipe name, so agents of different tests
            // do not receive each other's messages.
            string pipe = "work-test-" + Guid.NewGuid().ToString("N");
            var output = new StringWriter();
            using (new WorkAgent.Agent(output, pipe))
            {
                // The client sends to the bare pipe name, so the expected line carries no user
                // suffix, unlike the communicator's lines checked below. The message's JSON comes
                // first with type_full_name, then session_id and channel_id.
                WIPCLocalMachineClient<WIPCInstallUpdateMessage>.Send(pipe, new WIPCInstallUpdateMessage { ChannelId = "beta", SessionId = 1 });
                Assert.Equal(pipe + ": {\"type_full_name\":\"weldaVo.iwObjects.WIPCInstallUpdateMessage\",\"session_id\":1,\"channel_id\":\"beta\"}",
                    Lines(output, 1).Single());
            }
        }

        [Fact]
        public void UpdaterIgnoresAnUnknownMessage()
        {
            // "reboot" is not a message the updater handles. The command must still return 0 with
            // a succeeded status.
            var output = CommandTests.Run(out _, "--server", "http://127.0.0.1:1", "--user", "ann", "weldaVo.iwCommands.WUpdaterRxCmd",
                "weldaVo.Command.CustomProperties.param=message:reboot,update_channel:beta", "weldaVo.UnitTest=1");
            Assert.Equal("0", output["Execute returned"]);
            Assert.Equal("iwCommandExecuteSucceeded", output["CommandExecuteStatus"]);
        }

        [Fact]
        public void AgentGetsActivitiesAtTheAddressItsSettingGivesAndAMissingAgentIsNoError()
        {
            string pipe = "work-test-" + Guid.NewGuid().ToString("N");
            // Writes this test's pipe name into the current user's settings so that
            // WAgentCommunicator finds the agent; the finally block deletes only this value.
            using (var key = Registry.CurrentUser.CreateSubKey(WAgentCommunicator.SettingsKey))
                key.SetValue(WAgentCommunicator.AgentPipeNameValue, pipe);
            try
            {
                var output = new StringWriter();
                using (new WorkAgent.Agent(output, pipe))
                {
                    // The assertions expect exactly three lines: the begin message, then count 1
                    // of 2, then count 2 of 2. Not every counter call here therefore sends a
                    // message.
                    WAgentCommunicator.ActivityBegin(WIPCActivityType.DownloadDocuments, "Downloading 2 documents");
                    var counter = new WActivityCounter(WIPCActivityType.DownloadDocuments, 2);
                    counter.Count();
                    counter.Activate();
                    counter.Count();
                    counter.CountToEnd();
                    counter.CountToEnd();
                    var lines = Lines(output, 3);
                    Assert.Equal(3, lines.Length);
                    // The communicator addresses the pipe name followed by "." and the user name,
                    // and the agent echoes that name as each line's prefix.
                    Assert.All(lines, l => Assert.StartsWith(pipe + "." + Environment.UserName + ": ", l));
                    Assert.Contains("\"message\":\"Downloading 2 documents\"", lines[0]);
                    Assert.Contains("\"count\":1,\"total\":2", lines[1]);
                    Assert.Contains("\"count\":2,\"total\":2", lines[2]);
                }
                // By now the agent has been disposed, so ActivityEnd finds no listener. It must
                // return within five seconds instead of hanging or failing the test.
                var watch = Stopwatch.StartNew();
                WAgentCommunicator.ActivityEnd(WIPCActivityType.DownloadDocuments, "done", null);
                Assert.True(watch.ElapsedMilliseconds < 5000);
            }
            finally
            {
                using (var key = Registry.CurrentUser.CreateSubKey(WAgentCommunicator.SettingsKey))
                    key.DeleteValue(WAgentCommunicator.AgentPipeNameValue);
            }
        }

        [Fact]
        public void PingHttpServerServesThePackageUntilItIsPinged()
        {
            // The command serves WebApp.zip from the test's base directory. The package holds one
            // entry, the about page at work/dialogs/about/index.html.
            string package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApp.zip");
            // ZipArchiveMode.Create creates a new file and fails if one already exists, which is
            // why the finally block deletes the package.
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("work/dialogs/about/index.html").Open()))
                writer.Write("<p>About</p>");
            try
            {
                int port = FreePort();
                var run = RunPing(port);
                string page = null;
                // WebException covers refused connections while the server is still starting; the
                // loop stops at the first page it gets.
                for (int i = 0; i < 50 && page == null; i++)
                {
                    try { page = new WebClient().DownloadString($"http://127.0.0.1:{port}/work/dialogs/about/index.html"); }
                    catch (WebException) { Thread.Sleep(100); }
                }
                Assert.Equal("<p>About</p>", page);
                // Serving a page must not end the command; it is still running at this point.
                Assert.False(run.IsCompleted);
                // The /userphoto request passes with either an image response or a 404. After
                // these requests the command must end within five seconds and return 0.
                try
                {
                    using (var photo = WebRequest.Create($"http://127.0.0.1:{port}/userphoto").GetResponse())
                        Assert.StartsWith("image/", photo.ContentType);
                }
                catch (WebException e)
                {
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
                }
                Assert.True(run.Wait(5000));
                Assert.Equal("0", run.Result);
            }
            finally
            {
                File.Delete(package);
            }
        }

        [Fact]
        public void PingHttpServerOnAPortInUseEndsAtOnce()
        {
            // The listener holds the port, so the command finds it in use. It must still finish
            // within five seconds and return 0.
            var holder = new TcpListener(IPAddress.Loopback, FreePort());
            holder.Start();
            try
            {
                var run = RunPing(((IPEndPoint)holder.LocalEndpoint).Port);
                Assert.True(run.Wait(5000));
                Assert.Equal("0", run.Result);
            }
            finally
            {
                holder.Stop();
            }
        }
    }
}
