/*
 * Drives WorkToolsHost.Main with command-line arguments and reads back what commands print. Run
 * swaps Console.Out for a StringWriter, restores it even if Main throws, and turns lines of the
 * form "name = value" or "name: value" into a dictionary; the StandIn overload adds the server
 * URL, user and password. Several tests set registry values under the current user and read them
 * back. ScriptedLoginForm is registered as the login plug-in for one test and receives its address
 * through static fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Tools;
using weldaVo.Work.Tools.Host;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// A login form plug-in that answers as a user would: first with an empty address, then with
    /// the address it is given.
    /// </summary>
    public class ScriptedLoginForm : IfiwLoginForm
    {
        /// <summary>
        /// The test cannot reach the plug-in instance the host creates, so these static fields
        /// carry the address in and the warnings out.
        /// </summary>
        public static string Address;
        public static readonly List<string> Warnings = new List<string>();
        /// <summary>
        /// Counts ShowForm calls, so that only the first answer is the empty address.
        /// </summary>
        private int _shown;

        public string BaseWebAddress { get; set; }
        public List<string> Serverlist { get; set; }
        /// <summary>
        /// Write-only: each error text the host sets is appended to Warnings.
        /// </summary>
        public string SetLoginErrorInfo { set => Warnings.Add(value); }

        public System.Windows.Forms.DialogResult ShowForm()
        {
            // The first call gives "", and every later call gives Address. The result is OK every
            // time.
            BaseWebAddress = _shown++ == 0 ? "" : Address;
            return System.Windows.Forms.DialogResult.OK;
        }

        public System.Windows.Forms.DialogResult ShowForm(System.Windows.Forms.IWin32Window owner) => ShowForm();
        public void CloseForm() { }
        public void DisposeForm() { }
    }

    public class CommandTests
    {
        /// <summary>
        /// Runs the start with the arguments; the printed lines by name, and the exit code.
        /// </summary>
        internal static Dictionary<string, string> Run(out int exitCode, params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { exitCode = WorkToolsHost.Main(args); }
            finally { Console.SetOut(console); }
            // Keeps only lines containing " = " or ": ", drops a trailing '\r', and splits at the
            // first separator found into key and value. For example, "Execute returned = 0" gives
            // key "Execute returned" with value "0". When a key repeats, GroupBy with Last keeps
            // the value printed last.
            return output.ToString().Split('\n').Where(l => l.Contains(" = ") || l.Contains(": "))
                .Select(l => l.TrimEnd('\r').Split(new[] { " = ", ": " }, 2, StringSplitOptions.None))
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
        }

        internal static Dictionary<string, string> Run(StandIn standIn, string progId, params string[] items)
        {
            // The arguments are the server, user and password, then the command's ProgID, then any
            // extra items.
            return Run(out _, new[] { "--server", standIn.Url, "--user", "ann", "--password", "secret", progId }.Concat(items).ToArray());
        }

        private static IWCommandExecuteStatus Status(Dictionary<string, string> output) =>
            (IWCommandExecuteStatus)Enum.Parse(typeof(IWCommandExecuteStatus), output["CommandExecuteStatus"]);

        [Fact]
        public void PingSucceedsWhileTheServerRunsAndStaysInProgressWhenItStops()
        {
            using (var standIn = new StandIn())
            {
                // While the StandIn runs, the ping succeeds. After Stop, it reports in progress
                // rather than a failure.
                Assert.Equal(IWCommandExecuteStatus.iCES_SUCCEEDED, Status(Run(standIn, "weldaVo.iwCommands.WPingCmd")));
                standIn.Stop();
                Assert.Equal(IWCommandExecuteStatus.iCES_INPROGRESS, Status(Run(standIn, "weldaVo.iwCommands.WPingCmd")));
            }
        }

        [Fact]
        public void GetAvailableServersPublishesTheManagerAndTheList()
        {
            using (var standIn = new StandIn())
            {
                var output = Run(standIn, "weldaVo.iwCommands.WGetAvailableServers");
                // The server manager is printed as its type's full name, and the server list must
                // include the StandIn URL.
                Assert.Equal(typeof(WServerMgr).FullName, output["weldaVo.ServerMgr"]);
                Assert.Contains(standIn.Url, output["weldaVo.AvailableServers"]);
            }
        }

        [Fact]
        public void LogoffRunsTheLogoutCommandAndTheServerDropsTheToken()
        {
            // The session from the StandIn is logged off through IWLogoffRequester. Execute must
            // return 0, after which the server no longer holds the token.
            using (var standIn = new StandIn())
            using (var session = standIn.Session())
            {
                var rest = session.Server.RestService;
                Assert.True(rest.IsSessionValid());
                Assert.Equal(0, ((IWLogoffRequester)session).Execute());
                Assert.False(session.Server.TokenExists);
            }
        }

        [Fact]
        public void SnapConnectRegistersTheServerAndSavesTheUserConfiguration()
        {
            using (var standIn = new StandIn())
            {
                // The server name is the StandIn URL's host and port. After connecting, the user
                // configuration file must contain the full URL.
                var output = Run(standIn, "weldaVo.iwCommands.WSnapConnectCmd", "weldaVo.Selected.ServerName=" + new Uri(standIn.Url).Authority);
                Assert.Equal(IWCommandExecuteStatus.iwCommandExecuteCompleted, Status(output));
                Assert.Equal(typeof(WServerMgr).FullName, output["weldaVo.ServerMgr"]);
                Assert.Contains(standIn.Url, File.ReadAllText(WServerMgr.Instance.UserConfigureFile));

                // An empty server name falls back to the preferred server.
                Assert.Equal(IWCommandExecuteStatus.iwCommandExecuteCompleted,
                    Status(Run(standIn, "weldaVo.iwCommands.WSnapConnectCmd", "weldaVo.Selected.ServerName=")));
            }
        }

        [Fact]
        public void SnapConnectReportsWrongPasswordAndStoppedServer()
        {
            using (var standIn = new StandIn())
            {
                // With a wrong password, the first parsed key is the logon failure line, Execute
                // fails with a WebException, and the exit code is 1.
                var args = new[] { "--server", standIn.Url, "--user", "ann", "--password", "wrong", "weldaVo.iwCommands.WSnapConnectCmd" };
                var output = Run(out int exitCode, args);
                Assert.StartsWith("logon failed (1)", output.Keys.First());
                Assert.StartsWith("WebException", output["Execute failed"]);
                Assert.Equal(1, exitCode);

                // The same arguments run again after Stop give a fail status and -1.
                standIn.Stop();
                output = Run(out exitCode, args);
                Assert.Equal(IWCommandExecuteStatus.iwCommandExecuteFail, Status(output));
                Assert.Equal("-1", output["Execute returned"]);
            }
        }

        [Fact]
        public void LoginFormWithoutPasswordWarnsOfAnEmptyAddressAndTakesTheNextOne()
        {
            using (var standIn = new StandIn())
            using (var key = Registry.CurrentUser.CreateSubKey(WPlugInHost.PlugInsKey + @"\ui"))
            {
                key.SetValue("login", typeof(ScriptedLoginForm).Assembly.Location);
                try
                {
                    ScriptedLoginForm.Address = standIn.Url;
                    ScriptedLoginForm.Warnings.Clear();
                    // With a null password the host turns to the login form. Its first, empty
                    // answer yields the single warning, and its second answer becomes
                    // session.Server.Url.
                    var session = new WHostSession("http://127.0.0.1:1", "ann", null);
                    Assert.Equal(1, session.Server.AutoLogin(out int status, out _));
                    Assert.Equal(1, status); // the address was taken; without a password the server refuses
                    Assert.Single(ScriptedLoginForm.Warnings);
                    Assert.Equal(standIn.Url, session.Server.Url);
                }
                finally
                {
                    key.DeleteValue("login");
                }
            }
        }

        [Fact]
        public void SmallCommandsRunFromTheStart()
        {
            using (var standIn = new StandIn())
            {
                // The locale printed under iwFilePickerLocale must equal iwForms.Options.Locale.
                Assert.Equal(iwForms.Options.Locale, Run(standIn, "weldaVo.iwCommands.WGetCustomUILanguage")["iwFilePickerLocale"]);
                Assert.Equal("0", Run(standIn, "weldaVo.iwCommands.WViewChangeCmd")["Execute returned"]);
                Assert.Equal("0", Run(standIn, "weldaVo.iwCommands.WSelectAttachsCmd")["Execute returned"]);
            }
        }

        [Fact]
        public void AddinReenableSetsLoadBehaviorAndFailsWithoutItsParameter()
        {
            // The add-in key lives under a test-only path and starts at LoadBehavior 2. The
            // command, given the path as its param, must set it to 3; without the param it fails.
            // DeleteSubKeyTree then removes the whole Tests subtree.
            const string addin = @"Software\weldaVo\Tests\Addins\Stamp";
            using (var standIn = new StandIn())
            {
                using (var key = Registry.CurrentUser.CreateSubKey(addin))
                    key.SetValue("LoadBehavior", 2);
                var output = Run(standIn, "weldaVo.iwCommands.WAddinReenableCmd", "weldaVo.Command.CustomProperties.param=" + addin);
                Assert.Equal("0", output["Execute returned"]);
                using (var key = Registry.CurrentUser.OpenSubKey(addin))
                    Assert.Equal(3, key.GetValue("LoadBehavior"));

                output = Run(standIn, "weldaVo.iwCommands.WAddinReenableCmd");
                Assert.Equal(IWCommandExecuteStatus.iwExecuteFailed, Status(output));
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\weldaVo\Tests");
            }
        }

        [Fact]
        public void StartupRegKeyHandlerResetsWorkOfflineWhenOneOfficeAppRuns()
        {
            const string adfs = @"Software\weldaVo\Work\10.0\ADFS\RegisteredServers";
            // Copies /bin/sleep to a file named "excel" in the temp folder and runs it for 30
            // seconds, so that a process of that name is running. WorkOffline, set to 1, must be 0
            // after the command; the process is killed in the finally block.
            var excel = Path.Combine(Path.GetTempPath(), "excel");
            File.Copy("/bin/sleep", excel, true);
            using (var standIn = new StandIn())
            using (var app = Process.Start(excel, "30"))
            {
                try
                {
                    using (var key = Registry.CurrentUser.CreateSubKey(adfs))
                        key.SetValue("WorkOffline", 1);
                    Run(standIn, "weldaVo.iwCommands.WStartupRegKeyHandlerCmd");
                    using (var key = Registry.CurrentUser.OpenSubKey(adfs))
                        Assert.Equal(0, key.GetValue("WorkOffline"));
                }
                finally
                {
                    app.Kill();
                }
            }
        }
    }
}
