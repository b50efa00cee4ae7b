/*
 * Turns an NRL file into a web link for its target. Execute parses the file named in the
 * NRL-file-name context item and looks for a server matching its database and server names. If
 * none matches, it falls back to the preferred server, but only when that server lists the
 * database. It then connects through HandleSnapConnect, and only if the server ends up connected
 * adds the link and the server token as context items. The accepted and returned context-item
 * lists both start empty.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System.Linq;
using System.Text;

namespace weldaVo.iwCommands
{
    #region WDownloadNrlDocumentCmd
    /// <summary>
    /// WDownloadNrlDocumentCmd downloads document referred by NRL file.
    /// </summary>
    [ComVisible(true)]
    [ProgId("weldaVo.iwCommands.WDownloadNrlDocumentCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("4B2608C0-130E-4ACF-A2B9-1B91F4438339")]
    public class WDownloadNrlDocumentCmd : WBaseCommand
    {
        protected ArrayList _acceptedContextItems;
        protected ArrayList _returnedContextItems;

        protected Utilities _oUtil;
        protected IWWeldaVoServer _server;

        public WDownloadNrlDocumentCmd()
        {
            this.Name = "weldaVo.iwCommands.WDownloadNrlDocumentCmd";
            this.CommandType = IWCommandType.iwCommandOutOfProc;
            _oUtil = new Utilities();
            _server = null;

            InitContextItemsHelper();
        }

        protected void InitContextItemsHelper()
        {
            _acceptedContextItems = new ArrayList();
            _returnedContextItems = new ArrayList();
        }

        public override ArrayList AcceptedContextItems
        {
            get { return _acceptedContextItems; }
        }

        public override ArrayList ReturnedContextItems
        {
            get { return _returnedContextItems; }
        }

        /// <summary>
        /// Resolves the server for the NRL file and returns a web link with the server token in the
        /// context items. An error is reported when no server is found or when an exception
        /// occurs while resolving the link.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            // update commands counter
            base.Execute();

            try
            {
                var nrlPath = ContextItems.ObjectByName(_WELDAVO_NRL_FILE_NAME_) as string;
                ParseNrl pnrl = new ParseNrl();
                pnrl.Parse(nrlPath);

                bool isAlreadySignedIn = true;

                // The match uses both the parsed database and the parsed server name. A null
                // result leads to the preferred-server fallback below.
                IWWeldaVoServer pDocServer = ((IWServerMgr)WServerMgr.Instance).GetBestMatchedServer(pnrl.Database, pnrl.Server, out isAlreadySignedIn);
                if (pDocServer == null)
                {
                    Log.Info("Unable to find best matched server " + pnrl.Server + " for database " + pnrl.Database);
                    // attempt to get user's preferred server
                    pDocServer = WServerMgr.Instance?.PreferredServer;

                    if (pDocServer == null)
                    {
                        Log.Info("Unable to find preferred Server");
                        Log.TraceExit();
                        return (long)iwResult.iwError;
                    }
                    //Make sure the Database that user chose belongs to preferred server. 
                    //This is necessary because we take the preferred Server first in case if multiple servers have same database. 		
                    //If database is not present in preferred server then take the first one.

                    bool bFound = false;
                    var databases = pDocServer.Databases;
                    if (databases != null)
                    {
                        // The comparison ignores case, so "Active" and "ACTIVE" match. A null
                        // Databases list leaves bFound false, which returns iwError.
                        foreach (var database in databases)
                        {
                            if(database.ToUpperInvariant() == pnrl.Database.ToUpperInvariant())
                            {
                                Log.Info("match found, input: db=" + pnrl.Database + ", preferred server=" + pDocServer.Display_name + " NrlParsedServer was " + pnrl.Server);
                                bFound = true;
                                break;
                            }
                        }
                    }
                    if(!bFound)
                    {
                        Log.Info("Unable to find database " + pnrl.Database + " in preferred Server " + pDocServer.Display_name + " NrlParsedServer was " + pnrl.Server);
                        Log.TraceExit();
                        return (long)iwResult.iwError;
                    }
                }

                // The server is passed by ref, so the connection check and the link below use
                // whatever server this call leaves in pDocServer. A non-success result is returned
                // as is.
                long lresult = Utilities.HandleSnapConnect(this, ref pDocServer);
                if (lresult != (long)iwResult.iwSuccess)
                    return lresult;

                // When the server is not connected, no items are added, yet Execute still returns
                // iwSuccess.
                if (pDocServer.IsConnected == IWEnumConnectionMode.iwConnectConnected)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("https://" + pDocServer.Domain + "/work/link/");

                    // The link is the domain, then "/work/link/", then a type letter, then the
                    // object ID. A folder gives "f/", a workspace gives "w/", and every other
                    // type, documents included, gives "d/".
                    switch (pnrl.LinkType)
                    {
                        case ParseNrl.NrlType.Folder:
                            sb.Append("f/");
                            break;
                        case ParseNrl.NrlType.Workspace:
                            sb.Append("w/");
                            break;
                        default:
                            sb.Append("d/");
                            break;
                    }

                    sb.Append(pnrl.LinkObject.ID);

                    ContextItems.Add(_WELDAVO_RETURN_FILE_NAME_, sb.ToString());
                    ContextItems.Add(_WELDAVO_SERVER_TOKEN_, pDocServer.Token);                                    
                }

            }
            catch (Exception ex)
            {
                // Any exception from parsing, server lookup or link building is logged at info
                // level only and reported as iwError.
                Log.Info("Unable to resolve NRL document: " + ex.Message);
                Log.TraceExit();
                return (long)iwResult.iwError;
            }

            Log.TraceExit();
            return (long)iwResult.iwSuccess;
        }
    }
    #endregion
}
