/*
 * Resolves a document link to a concrete document on a server. Execute requires a server name,
 * connects through WServerMgr, and accepts only the profile.search method. That method builds a
 * REST query from the attribute-to-value dictionary in the context and runs it against one
 * database. It puts the newest version of the first result's document number into
 * weldaVo.SelectedWObject. Every failure path returns -1, with web exceptions and all other
 * exceptions going to separate handlers.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Resolving the link created via profile.search
    /// </summary>
    [Guid("93669967-4375-4076-A45C-1B9789541165")]
    [ProgId("weldaVo.iwCommands.WResolveDocumentLinkCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [System.Reflection.DefaultMember("Name")]
    public class WResolveDocumentLinkCmd : WBaseCommand
    {
        /// <summary>
        /// Compared with the lower-cased method item, so any casing of profile.search is accepted.
        /// </summary>
        private const string METHOD_PROFILE_SEARCH = "profile.search";

        public WResolveDocumentLinkCmd()
        {
            this.Name = "weldaVo.iwCommands.WResolveDocumentLinkCmd";
            this.CommandType = IWCommandType.WApplicationCommand;
            this.AcceptedContextItems = new System.Collections.ArrayList();
            this.ReturnedContextItems = new System.Collections.ArrayList();

            InitContextItemsHelper();
        }

        /// <summary>
        /// Executes the command. 
        /// </summary>
        /// <returns> 0 if executes successfully, -1 if not. </returns>
        public override long Execute()
        {
            Log.TraceEnter();
            // Sets Documents and ExecuteStatus and invoke pre-execute event
            base.Execute();

            long ret;
            try
            {
                // A missing item and an empty name both fail with ExecutionFailure before any
                // connection attempt.
                var serverName = ContextItems.ObjectByName("weldaVo.Selected.ServerName")?.ToString();
                if (string.IsNullOrEmpty(serverName))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.ExecutionFailure;
                    Log.TraceExit("return : -1, reason : missing context item weldaVo.Selected.ServerName");
                    return -1;
                }

                IWWeldaVoServer server = null;
                // SnapConnect fills server by ref; a null server or one not online ends with
                // NotConnected.
                WServerMgr.InstanceEx.SnapConnect(serverName, ref server, ContextItems);
                if (server == null || server.IsConnected != IWEnumConnectionMode.ConnectionOnline)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.NotConnected;
                    Log.TraceExit("return : -1, reason : no connection.");
                    return -1;
                }

                // A missing method item gives null, which matches nothing and ends with
                // InvalidContextItem.
                var method = ContextItems.ObjectByName("weldaVo.ResolveDocumentLinkMethod")?.ToString().ToLowerInvariant();
                if (method == WResolveDocumentLinkCmd.METHOD_PROFILE_SEARCH)
                {
                    ret = this.ResolveViaProfileSearch(server);
                    // 0 from the search gives ExecutionSuccess; -1, meaning no match, gives
                    // OtherApplicationError.
                    CommandExecuteStatus = ret == 0 ? IWCommandExecuteStatus.ExecutionSuccess : IWCommandExecuteStatus.OtherApplicationError;
                }
                else
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.InvalidContextItem;
                    Log.TraceExit("return : -1, reason : resolving method not supported.");
                    return -1;
                }
            }
            catch (WebException wex)
            {
                CheckWebException(wex);
                Log.TraceExit();
                return -1;
            }
            catch (Exception ex)
            {
                // MissingFieldException and InvalidCastException thrown by ResolveViaProfileSearch
                // end up here, so bad input also returns -1.
                CheckCommonException(ex);
                Log.TraceExit();
                return -1;
            }

            Log.TraceExit();
            return ret;
        }

        /// <summary>
        /// Requires a database id and a non-empty attribute-to-value dictionary, and throws when
        /// either is missing. On success it adds the chosen document as weldaVo.SelectedWObject and
        /// returns 0; with no match it returns -1.
        /// </summary>
        protected virtual long ResolveViaProfileSearch(IWWeldaVoServer server)
        {
            // Because of ToString, any object stored as the database item is accepted as long as
            // its text is non-empty.
            var dbid = ContextItems.ObjectByName("weldaVo.DocumentProfileSearchDatabase")?.ToString();
            if (string.IsNullOrEmpty(dbid))
            {
                throw new MissingFieldException("missing context item weldaVo.DocumentProfileSearchDatabase");
            }

            // The item must be exactly a Dictionary<WSProfileAttributeID, string>; any other type
            // reads as null and throws like a missing item.
            var profileSearch = ContextItems.ObjectByName("weldaVo.DocumentProfileSearch") as Dictionary<WSProfileAttributeID, string>;
            if (profileSearch == null || !profileSearch.Any())
            {
                throw new MissingFieldException("missing context item weldaVo.DocumentProfileSearch");
            }

            var query = new WRestQuery();
            foreach (var kvp in profileSearch)
            {
                Log.Debug(String.Format("profile search criteria: {0} = {1}", kvp.Key, kvp.Value));
                var attrStr = this.MapSearchableProfileAttributeIDToString(kvp.Key);
                // One unmappable attribute fails the whole search instead of being skipped.
                if (string.IsNullOrEmpty(attrStr))
                {
                    throw new InvalidCastException(String.Format("cannot map attribute id {0} to REST query", kvp.Key));
                }
                // Each pair becomes one criterion, so {CUST3: A, DOCUMENT_COMMENT: B} gives
                // custom3=A and comments=B.
                query.Add(attrStr, kvp.Value);
            }

            bool noAccess;
            var docs = server.RestAgency.DocumentAgent.GetDocuments(dbid, query, out noAccess);
            // An empty result is a normal miss: it is logged and returns -1 without throwing.
            if (docs == null || !docs.Any())
            {
                Log.Warn("no document found to match profile search criteria");
                return -1;
            }

            var doc = docs[0]; // search result is sorted by doc num
            // Trace: results (DocNum 100 v1, 100 v3, 100 v2, 101 v1) start at 100 v1, switch to
            // 100 v3, keep it over 100 v2, and log 101 as ignored, so 100 v3 is chosen; equal
            // version numbers keep the earlier entry.
            for (int i = 1; i < docs.Length; i++) // skip the first one, so as to begin comparing version num and choose the latest
            {
                var curDoc = docs[i];
                if (curDoc.DocNum == doc.DocNum)
                {
                    if (curDoc.VersionNumber > doc.VersionNumber)
                    {
                        doc = curDoc;
                    }
                }
                else
                {
                    Log.Warn(String.Format("ignored document {0} in the result, reason: expect doc num {1}", curDoc.ID, doc.DocNum));
                }
            }

            Log.Debug("resolved to " + doc.ID);
            // Only the chosen ID and the server's display name are passed on, and WObject.FromID
            // builds the returned object from them.
            this.ContextItems.Add("weldaVo.SelectedWObject", WObject.FromID(doc.ID, server.Display_name));
            return 0;
        }

        /// <summary>
        /// Maps comments, custom3 through custom20, custom29 and custom30 to REST field names; any
        /// other ID returns an empty string, which ResolveViaProfileSearch turns into an
        /// InvalidCastException.
        /// </summary>
        private string MapSearchableProfileAttributeIDToString(WSProfileAttributeID attrId)
        {
            switch (attrId)
            {
                case WSProfileAttributeID.DOCUMENT_COMMENT:
                    return "comments";
                case WSProfileAttributeID.CUST3:
                    return "custom3";
                case WSProfileAttributeID.CUST4:
                    return "custom4";
                case WSProfileAttributeID.CUST5:
                    return "custom5";
                case WSProfileAttributeID.CUST6:
                    return "custom6";
                case WSProfileAttributeID.CUST7:
                    return "custom7";
                case WSProfileAttributeID.CUST8:
                    return "custom8";
                case WSProfileAttributeID.CUST9:
                    return "custom9";
                case WSProfileAttributeID.CUST10:
                    return "custom10";
                case WSProfileAttributeID.CUST11:
                    return "custom11";
                case WSProfileAttributeID.CUST12:
                    return "custom12";
                case WSProfileAttributeID.CUST13:
                    return "custom13";
                case WSProfileAttributeID.CUST14:
                    return "custom14";
                case WSProfileAttributeID.CUST15:
                    return "custom15";
                case WSProfileAttributeID.CUST16:
                    return "custom16";
                case WSProfileAttributeID.CUST17:
                    return "custom17";
                case WSProfileAttributeID.CUST18:
                    return "custom18";
                case WSProfileAttributeID.CUST19:
                    return "custom19";
                case WSProfileAttributeID.CUST20:
                    return "custom20";
                case WSProfileAttributeID.CUST29:
                    return "custom29";
                case WSProfileAttributeID.CUST30:
                    return "custom30";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Accepted names cover the inputs Execute and ResolveViaProfileSearch read, plus
        /// weldaVo.CalledFromIwlnrl and ApplicationName, which neither reads; the only returned
        /// item is weldaVo.SelectedWObject.
        /// </summary>
        private void InitContextItemsHelper()
        {
            AcceptedContextItems.Add("weldaVo.CalledFromIwlnrl");
            AcceptedContextItems.Add("ApplicationName");
            AcceptedContextItems.Add("weldaVo.Selected.ServerName");
            AcceptedContextItems.Add("weldaVo.DocumentProfileSearch");
            AcceptedContextItems.Add("weldaVo.DocumentProfileSearchDatabase");
            AcceptedContextItems.Add("weldaVo.ResolveDocumentLinkMethod");

            ReturnedContextItems.Add("weldaVo.SelectedWObject");
        }
    }


}
