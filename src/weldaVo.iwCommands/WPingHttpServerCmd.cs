/*
 * Starts a local HTTP server with a user-photo handler, waits up to about a minute while it keeps
 * running, then stops and disposes it. If the server is not running when the wait ends, it
 * launches the iwl: link from the command's custom properties. Execute returns 0 in every case.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;

namespace weldaVo.iwCommands
{
    public class WPingHttpServerCmd : WBaseCommand
    {
        public override long Execute()
        {
            var PhotoHandler = new iwZipHttpServer.iwUserPhotoHandler();
            iwZipHttpServer.IResponseHandler[] handlers = { PhotoHandler };

            // Port and action come from the weldaVo.Command.CustomProperties item; a missing item
            // or value throws inside the helper, which logs it and falls back.
            int port = getConfiguredPort();
            var server = new iwZipHttpServer.iwZipHttpServer(handlers, port, true);
            
            DateTime start = DateTime.Now;
            TimeSpan span = DateTime.Now - start;
            // span.Minutes is the minutes part of the elapsed time, so the loop ends once 60
            // seconds have passed, checking once per second.
            while (server.IsRunning && span.Minutes < 1)
            {
                System.Threading.Thread.Sleep(1000);
                span = DateTime.Now - start;
            }
           
            var isRuning = server.IsRunning;
            server.Stop();
            server.Dispose();

            // Only a server that is no longer running after the wait triggers the follow-up
            // action.
            if (!isRuning)
            {
                runFollowUpAction();
            }
            
            return 0;
        }

        private void runFollowUpAction()
        {
            string iwlnurl = getAction();
            // Only strings starting with iwl: are launched; anything else, including the empty
            // default, does nothing.
            if (!string.IsNullOrEmpty(iwlnurl) && iwlnurl.StartsWith("iwl:"))
            {
                try
                {
                    System.Diagnostics.Process.Start(iwlnurl);
                }
                catch(Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.BaseException, ex, ex.Message);
                }
            }
        }

        private int getConfiguredPort()
        {
            int port = 9543;
            try
            {
                int iPort;
                var portstr = (ContextItems.ItemByName("weldaVo.Command.CustomProperties").Object as IWContextItems).ItemByName("port").Object.ToString();
                // Non-numeric values keep the default 9543.
                if (int.TryParse(portstr, out iPort))
                {
                    port = iPort;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.BaseException, ex, "getConfiguredPort");
            }

            return port;
        }

        private string getAction()
        {
            string val = string.Empty;
            try
            {
                var strval = (ContextItems.ItemByName("weldaVo.Command.CustomProperties").Object as IWContextItems).ItemByName("action").Object.ToString();
                if (!string.IsNullOrEmpty(strval))
                {
                    val = System.Net.WebUtility.UrlDecode(strval);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.BaseException, ex, ex.Message);
            }

            return val;
        }
    }
}
