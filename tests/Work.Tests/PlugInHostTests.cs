/*
 * Registers this test assembly as a "wcs" plug-in under the current user's plug-in key, loads it
 * with WCSPlugInHost, and sends notifications. RecordingWcsPlugIn counts the uploads it hears in a
 * static field. The log file shows how an unsupported notification is handled. The registry key is
 * removed in finally, whatever the outcome.
 */
using System;
using System.IO;
using Microsoft.Win32;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// A "wcs" plug-in as a third party writes one: it subscribes to the host's notifications.
    /// </summary>
    public class RecordingWcsPlugIn
    {
        /// <summary>
        /// Static, because the host builds the plug-in instance itself and the test has no
        /// reference to it.
        /// </summary>
        public static int Uploads;

        /// <summary>
        /// The host is passed to the constructor, and the only subscription made is to
        /// OnBeforeEMailUpload.
        /// </summary>
        public RecordingWcsPlugIn(IWCSPlugInHostNotifications host)
        {
            host.OnBeforeEMailUpload += (sender, e) => Uploads++;
        }
    }

    public class PlugInHostTests
    {
        [Fact]
        public void LoadsWcsPlugInDeliversUploadAndLogsUnsupportedNotification()
        {
            // The value name is the plug-in's name and the value is the path of the assembly the
            // host loads.
            using (var key = Registry.CurrentUser.CreateSubKey(WPlugInHost.PlugInsKey + @"\wcs"))
                key.SetValue("recording", typeof(RecordingWcsPlugIn).Assembly.Location);
            try
            {
                var host = new WCSPlugInHost();
                Assert.True(host.LoadPlugIns());

                // Reset before counting, because the static field keeps its value across tests in
                // the process.
                RecordingWcsPlugIn.Uploads = 0;
                host.OnNotify(WCSPlugInHost.SupportedNotifications.OnBeforeEMailUpload);
                Assert.Equal(1, RecordingWcsPlugIn.Uploads);

                // OnDummy reaches no handler: the count stays at 1 and the log gets a "not
                // supported notification" line.
                host.OnNotify(WCSPlugInHost.SupportedNotifications.OnDummy);
                Assert.Equal(1, RecordingWcsPlugIn.Uploads);
                Assert.Contains("not supported notification: OnDummy", File.ReadAllText(Log.FileName));
            }
            finally
            {
                // The key was created above, so DeleteSubKeyTree finds it even though the call
                // would throw on a missing key.
                Registry.CurrentUser.DeleteSubKeyTree(WPlugInHost.PlugInsKey + @"\wcs");
            }
        }
    }
}
