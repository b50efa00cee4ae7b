/*
 * Helpers for the save and new-version commands. They resolve a destination folder from the user's
 * selection, and reserve a virtual document on the server or build an offline "portable" one whose
 * uniqueness comes from its file path. They also find the latest version of a document, turn HTTP
 * status codes into localized text, and pull typed objects out of command context items. The
 * methods share state through wCmd.ContextItems, under keys such as "weldaVo.Save.NewProfile",
 * "weldaVo.UnitTest", "weldaVo.SelectedWObject" and "weldaVo.SelectedWObjects". Argument checks
 * throw before any work starts. In the file-naming methods, later failures are logged and shown in
 * an error box instead of reaching the caller.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Web;
using System.Diagnostics;
using System.Security.Policy;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;

namespace weldaVo.iwCommands
{
	/// <summary>
	/// Summary description for Utilities.
	/// </summary>
	public partial class Utilities
	{

        #region constant
        const string				LINK_START = "link_start";
		const string				LINK_END = "link_end";
		const string				REPEAT_START = "repeat_start";
		const string				REPEAT_END = "repeat_end";
		const string				OFFICE_DOCUMENT_TYPE = "office.document_type";
		const string				MAIL_MESSAGE = "mail_message";
		const string				ID_CUSTOM_DESCRIPTION = "custom_description";
		const string				CUSTOM_DESCRIPTION = "_description";
		const string				ID_CUSTOM = "custom";
		protected const string				OUTLOOK_APP = "Outlook.Application";
		protected const string				OUTLOOK_NAME = "OUTLOOK";

		private const int	SELECT_DOCUMENT = 1;

        #endregion

        public Utilities()
		{
		}

        #region public methods
        /// <summary>
        /// Asks the user for a destination folder and returns it, or null when the selection is
        /// cancelled or empty. The selected value may take several shapes: an IWObjects (its first
        /// item, if that is a folder), an IWFolder, or an ArrayList. For an ArrayList whose first
        /// element is a folder, that folder is used. If the first element is any other IWObject, a
        /// new WFolder is built that copies its ID and Database. If it is a string, a new WFolder
        /// is built that takes the string as its ID. Any other first element still yields a WFolder
        /// with neither value set.
        /// </summary>
        internal IWFolder GetDestinationFolder(IWCommand wCmd, ref IWEnumCallbackStatusType statusType )
        {
                        
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			if (wCmd == null)
			{
				throw new ArgumentNullException("wCmd");
			}
			object additionalInfo = null;

			// Reset first, so any status other than statusTypeNoAction seen after the selection
			// call must have come from that call.
			statusType = IWEnumCallbackStatusType.statusTypeNoAction;
			// The UI flag is turned off only for the duration of GetSelectedObjects and is
			// restored before any return, so later steps of the command see the caller's setting.
			bool saveFlag = wCmd.IsUIVisible;
			wCmd.IsUIVisible = false;
			object selectedObject = GetSelectedObjects(ref wCmd, "DestinationObject", true, 
				IWEnumFormType.IW_FORM_WORKSPACESEARCH, IWEnumObjectSelectionType.IW_OBJ_TYPE_FOLDER,
				ref additionalInfo, ref statusType);
			wCmd.IsUIVisible = saveFlag;
			// Any callback status other than statusTypeNoAction, such as a cancel, ends the method
			// with null even if something was selected.
			if (statusType != IWEnumCallbackStatusType.statusTypeNoAction || selectedObject == null)
			{
				Log.TraceExit(TracerItem.TRACE_LEVEL_VERBOSE);
				return null;
			}

			// For a non-single selection, the whole selected set is kept in the context under a
			// separate key. The chosen folder itself is stored further down under
			// "weldaVo.SelectedWObject".
			if (wCmd.SelectionType != IWEnumSelectionType.SINGLE)
			{
				wCmd.ContextItems.Add("weldaVo.SelectedWObjects", selectedObject);
			}

			IWFolder dest = null;
			IWObjects colobj = selectedObject as IWObjects;
			if (colobj != null && colobj.Count > 0)
			{
				// Only the first item is considered; if it is not a folder, dest stays null and
				// nothing is stored under "weldaVo.SelectedWObject".
				dest = colobj.Item(0) as IWFolder;
			}
			else
			{
				IWFolder temp = selectedObject as IWFolder;
				if (temp != null)
				{
					dest = temp;
				}
				else
				{
					ArrayList arr = selectedObject as ArrayList;
					if (arr != null && arr.Count > 0)
					{
						IWFolder f = arr[0] as IWFolder;
						if (f != null)
						{
							dest = f;
						}
						else
						{
							WFolder newFolder = new WFolder();
							IWObject wobj = arr[0] as IWObject;
							if (wobj != null)
							{
								newFolder.ID = wobj.ID;
								newFolder.Database = wobj.Database;
							}
							else
							{
								string id = arr[0] as string;
								if (id != null)
								{
									newFolder.ID = id;
								}
							}
							dest = newFolder;
						}
					}
				}
			}

			if (dest != null)
			{
				wCmd.ContextItems.Add("weldaVo.SelectedWObject", dest);
			}

			Log.TraceExit(TracerItem.TRACE_LEVEL_VERBOSE);			
			return dest;
		}

		/// <summary>
		/// Hands a non-empty JSON profile to WFolderManager; for null or empty JSON it returns null
		/// with ws set to null.
		/// </summary>
		internal static IWFolder GetWFolderFromJson(string jsonDocumentProfile, string serverName, out weldaVo.IWInterfaces.IWWorkspace ws)
		{
			ws = null;
			if (!string.IsNullOrEmpty(jsonDocumentProfile))
			{
				return WFolderManager.GetWFolderFromOutputDataJson(jsonDocumentProfile, serverName, out ws);
			}
			else
			{
				return null;
			}
		}

        /// <summary>
        /// Reserves a new virtual document in the folder's database and builds its profile
        /// from the given JSON profile, the command context or the file name.
        /// </summary>
        /// <param name="wCmd"></param>
        /// <param name="strFileName"></param>
        /// <param name="fld"></param>
        /// <param name="jsonDocumentProfile"></param>
        /// <param name="virtualDoc">The new virtual document, or null on failure.</param>
        internal static void GetFileNewFullName(IWCommand wCmd, string strFileName, IWFolder fld, string jsonDocumentProfile, out WDocument virtualDoc)
		{
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			virtualDoc = null;
			if (wCmd == null)
			{
				throw new ArgumentNullException("wCmd");
			}
			if (String.IsNullOrEmpty(strFileName))
			{
				throw new ArgumentNullException("strFileName");
			}
			if (fld == null)
			{
				throw new ArgumentNullException("fld");
			}
			// The database is required because the virtual document ID is reserved in that
			// database on the folder's server.
			if (String.IsNullOrEmpty(fld.Database))
			{
				throw new MissingFieldException("Folder's database is null");
			}
			if (String.IsNullOrEmpty(strFileName))
			{
				Log.TraceExit(TracerItem.TRACE_LEVEL_VERBOSE);
				return;
			}

			IWWeldaVoServer server = WServerMgr.Instance.Connect2DocServerByWObject(fld, wCmd != null ? wCmd.ContextItems : null);
			try
			{
				string docId = string.Empty;

				// Only an ONLINE server reserves an ID. Otherwise docId stays empty, the outcome
				// is logged, and the else branch near the end shows the agent's last request
				// error.
				if (server != null && server.IsConnected == IWEnumConnectionMode.ONLINE)
				{
					docId = server.RestAgency.DocumentAgent.GetVirtualDocument(fld.Database);
				}
				else if (server != null)
				{
					Log.Warn(string.Format("server {0} is not connected!", server.Display_name));
				}
				else
				{
					Log.Error(string.Format("Unable to locate server by database '{0}'", fld.Database));
				}

				if (!string.IsNullOrEmpty(docId))
				{
					IWDocument wDoc = null;
					//try to create wDoc from jsonDocumentProfile.
					if (!String.IsNullOrEmpty(jsonDocumentProfile))
					{
						// Profile precedence: the JSON is parsed into an existing profile, whose
						// Type is then cleared. If that fails, a new profile is built from the
						// JSON handed back by the parse. If none was handed back, the new profile
						// is built from the original JSON.
						wDoc = WDocProfileManager.GetWDocumentFromOutputDataJson(jsonDocumentProfile, server != null ? server.Display_name : null, out string jsonewdocprofile);
						if (wDoc != null)
						{
							//Save As & Save button from the Document Properties need to be working...for FOLDERS. So erase the type.
							wDoc.Type = "";
						}
						if (wDoc == null)
						{
							if (!String.IsNullOrEmpty(jsonewdocprofile))
							{
								//New document profile needed to be created.
								wDoc = WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(jsonewdocprofile, null, null, null);
							}
							else
							{
								wDoc = WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(jsonDocumentProfile, null, null, null);
							}
						}
					}
					//fallback mechanism
					if (wDoc == null)
					{
						// Fallback when no JSON profile produced a document: a WDocument stored
						// under "weldaVo.Save.NewProfile", otherwise a new one described by the
						// bare file name, e.g. "C:\Docs\Report.docx" gives "Report".
						wDoc = wCmd.ContextItems.ObjectByName("weldaVo.Save.NewProfile") as WDocument;
						if (wDoc == null)
						{
							wDoc = new WDocument();
							wDoc.Description = Path.GetFileNameWithoutExtension(strFileName);
						}
					}
					//set important information in wDoc.
					wDoc.ID = wDoc.VirtualID = docId;
					wDoc.IsVirtual = true;
					wDoc.ServerName = fld.ServerName;
					ReplaceUserID(wCmd, wDoc);
					wDoc.workspace_id = fld.Workspace?.ID;  
					wDoc.workspace_name = fld.Workspace?.Name;

					// A missing extension is taken from the file name with everything up to and
					// including its first dot removed, e.g. ".docx" becomes "docx".
					if (string.IsNullOrEmpty(wDoc.DocExtension))
					{
						wDoc.DocExtension = FileUtil.GetExtension(strFileName);
						if (!string.IsNullOrEmpty(wDoc.DocExtension))
						{
							int pos = wDoc.DocExtension.IndexOf('.');
							wDoc.DocExtension = (pos >= 0) ? wDoc.DocExtension.Substring(pos + 1) : wDoc.DocExtension;
						}
					}

					//if empty || tmp OR extension and wDoc.DocExtension are different
					string dotExt = FileUtil.GetExtension(strFileName);
					// The file name's extension overrides the profile's unless the file's own
					// extension is empty or "tmp". For example, profile "doc" with file "a.DOCX"
					// becomes "DOCX", while file "a.tmp" keeps "doc". The comparison ignores case.
					dotExt = dotExt?.TrimStart('.');
					if (!string.IsNullOrEmpty(dotExt) && dotExt.ToLowerInvariant() != "tmp")
					{
						if (string.IsNullOrEmpty(wDoc.DocExtension) || wDoc.DocExtension.ToLowerInvariant() == "tmp" ||
							(wDoc.DocExtension.ToLowerInvariant() != dotExt.ToLowerInvariant()))
						{
							wDoc.DocExtension = dotExt;
						}
					}
					//ensure wDoc.DocExtension is consistent with wDoc.Type
					var appType = WServerMgr.Instance.PreferredServer.TypesMapping?.ItemByApp_Extension(wDoc.DocExtension);
					// Type is looked up from the preferred server's type mapping, not the folder's
					// server. It becomes null when there is no mapping or no match, which replaces
					// any Type set earlier.
					wDoc.Type = appType?.ID;
					// virtualDoc is assigned only here, so any exception thrown before this point
					// leaves it null for the caller.
					virtualDoc = WDocumentManager.GetVirtualWDocumentFromID(docId, wDoc, wCmd.Options);
				}
				else
				{
					// The "weldaVo.UnitTest" context entry suppresses message boxes so the code
					// can run without user interaction.
					if (wCmd.ContextItems.ObjectByName("weldaVo.UnitTest") == null)
					{
						// The error box appears only when the document agent recorded a non-empty
						// last request error and the unit-test key is absent.
						if (!string.IsNullOrEmpty((server?.RestAgency.DocumentAgent as IWRestAgentStatus)?.LastRequestError))
						{
							weldaVo.iwObjects.iwMessageBox.Show((server.RestAgency.DocumentAgent as IWRestAgentStatus).LastRequestError, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
			}
			catch (Exception e)
			{
				// The last argument to the error box mirrors the unit-test check, so exceptions
				// are always published but shown to the user only outside tests.
				weldaVo.iwObjects.WProdCloudLog.PublishException(ExceptionType.LOCAL_EXCEPTION,e, "Utilities::GetNewDocumentFullPath");
				using (new EnableThemingInScope(true))
				{
					iwErrorBox.Show(e, wCmd.ToString(), null, wCmd.ContextItems.ObjectByName("weldaVo.UnitTest") == null);
				}
			}
			Log.TraceExit(TracerItem.TRACE_LEVEL_VERBOSE);
		}


		/// <summary>
		/// Replaces an author of "%userid%", compared case-insensitively, with the REST user ID of
		/// the document's server. Nothing changes when the document has no server or another
		/// author.
		/// </summary>
		internal static void ReplaceUserID(IWCommand wCmd, IWDocument wDoc)
		{
			if (wCmd == null)
				throw new ArgumentNullException(nameof(wCmd));
			if (wDoc == null)
				throw new ArgumentNullException(nameof(wDoc));

			if ( wDoc.Server != null && string.Compare(wDoc.Author, "%userid%", StringComparison.OrdinalIgnoreCase) == 0)
				wDoc.Author = wDoc.Server.RestService.UserID;
		}

		/// <summary>
		/// Writes a local workspace profile with the fixed ID "offline!0" and the localized
		/// portable name. Owner fields come from the preferred server's login user and are null
		/// when there is no preferred server or user. The creation date is recorded in UTC.
		/// </summary>
		internal static void CreatePortableSaveDefaultWorkspace()
        {
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			var workspace = new WWorkspace();
			var curUser = WServerMgr.Instance.PreferredServer?.LoginUser;

			workspace.Name = LocalizableResources.IDS_PORTABLE_NEWDOCS;
			workspace.ID = "offline!0";
			workspace.Owner = curUser?.id;
			workspace.Owner_Description = curUser?.full_name;
			workspace.Operator = curUser?.id;
            workspace.SetAttributeByID(WSProfileAttributeID.PROF_NAME,LocalizableResources.IDS_PORTABLE_NEWDOCS);
			workspace.SetAttributeByID(WSProfileAttributeID.PROF_OWNER_NAME, curUser?.full_name);
			workspace.SetAttributeByID(WSProfileAttributeID.PROF_CLIENT_MATTER_CREATE_DATE, DateTime.UtcNow);

			WWorkspaceProfileManager.WriteWorkspaceProfile(workspace);
			Log.TraceExit(TracerItem.TRACE_LEVEL_VERBOSE);
		}

        /// <summary>
        /// Builds an offline virtual document for a new file in workspace ws. Every attempt uses
        /// the same ID "offline!0.0", so the description is changed until the resulting file path
        /// is free.
        /// </summary>
        internal static void GetPortableFileNewFullName(IWCommand wCmd, string strFileName, IWWorkspace ws, out WDocument virtualDoc)
        {
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			virtualDoc = null;
			if (wCmd == null)
			{
				throw new ArgumentNullException("wCmd");
			}
			if (String.IsNullOrWhiteSpace(strFileName))
			{
				throw new ArgumentNullException("strFileName");
			}
			if (ws == null)
			{
				throw new ArgumentNullException("ws");
			}
			try
			{
				// Trimming happens before both the name and the extension are split off, so "
				// Memo.docx " yields description "Memo" and extension "docx".
				strFileName = strFileName.Trim();
				string idx = Path.GetFileNameWithoutExtension(strFileName);	
				string ext = FileUtil.GetExtension(strFileName);
				ext = ext.TrimStart('.');
				string docId = "offline!0.0";
				IWDocument wDoc = null;
				//try to create wDoc from jsonDocumentProfile.
				string jsonDocumentProfile = wCmd.ContextItems?.ObjectByName("weldaVo.Save.NewProfile") as String;
				if (!string.IsNullOrEmpty(jsonDocumentProfile))
				{
					// The replacement JSON handed back here is not used. A profile that cannot be
					// parsed ends in the plain fallback document below.
					wDoc = WDocProfileManager.GetWDocumentFromOutputDataJson(jsonDocumentProfile, ws.ServerName, out string jsonewdocprofile);
				}
				else
				{
					wDoc = wCmd.ContextItems?.ObjectByName("weldaVo.Save.NewProfile") as WDocument;
				}

				string newDescri = idx;
				//fallback mechanism
				if (wDoc == null)
				{
					wDoc = new WDocument
					{
						Description = newDescri,
						DocExtension = ext
					};
				}
				//set important information in wDoc.
				wDoc.DocExtension = string.IsNullOrEmpty(wDoc.DocExtension) ? ext : wDoc.DocExtension;
				// Type changes only when the preferred server's mapping knows the extension;
				// otherwise the profile's own Type is kept.
				var appType = WServerMgr.Instance.PreferredServer?.TypesMapping;
				if (appType != null)
				{
					var aType = appType.ItemByApp_Extension(wDoc.DocExtension);
					wDoc.Type = aType != null ? aType.ID : wDoc.Type;
				}

				// Each pass rebuilds the document under the current description. Any FileExists
				// result other than 1 counts as free. For example, if "Memo" and "_2_Memo" already
				// exist, the loop ends at "_3_Memo".
				int i = 1;
				do
				{
					wDoc.ID = wDoc.VirtualID = docId;
					wDoc.Description = newDescri;
					wDoc.Database = ws.Database;
					wDoc.workspace_id = ws.ID;
					wDoc.workspace_name = ws.Name;
					wDoc.IsVirtual = true;
					virtualDoc = WDocumentManager.GetVirtualWDocumentFromID(docId, wDoc, wCmd != null ? wCmd.Options: null);
					if (FileUtil.FileExists(virtualDoc.FilePath) != 1)
					{
						break;
					}
					else
					{
						newDescri = string.Format("_{0}_{1}", ++i, idx);
					}
					// The counter is tested after it is raised, so descriptions up to "_100_Memo"
					// are tried. The next step makes i 101 and throws, and the catch below reports
					// it.
					if (i > 100)
					{
						throw new ArgumentOutOfRangeException("strFileName", "GetPortableFileNewFullName: idx > 100 is not supported");
					}
				}
				while (true);
			}
			catch (Exception e)
			{
				weldaVo.iwObjects.WProdCloudLog.PublishException(ExceptionType.LOCAL_EXCEPTION, e, "Utilities::GetNewDocumentFullPath");
				// Outside tests the error box is always shown; with the unit-test key set, the
				// exception is only published.
				if ( wCmd.ContextItems?.ObjectByName("weldaVo.UnitTest") == null )
                {
					using (new EnableThemingInScope(true))
					{
						iwErrorBox.Show(e, wCmd.ToString(), null, true);
					}
                }
			}
			Log.TraceExit(TracerItem.TRACE_LEVEL_VERBOSE);
		}

		/// <summary>
		/// Returns the latest version of docObj and, through wCurrDoc, the version the command
		/// selected. If the selected version is not the latest and names one, that version is
		/// fetched, connecting a server first when none was given. A null result from either step,
		/// including a missing server, triggers Prompt with the original document and the best
		/// server known.
		/// </summary>
		internal static IWDocument GetLatestVersionById(IWCommand wCmd, IWWeldaVoServer server, IWObject docObj, out IWDocument wCurrDoc)
		{
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			if (wCmd == null)
			{
				throw new ArgumentNullException("wCmd");
			}
			if (docObj == null)
			{
				throw new ArgumentNullException("docObj");
			}

			//Prompt if doc can not be connected
			GetSelectedVersion(wCmd, docObj, out wCurrDoc);
			IWDocument latestDoc = wCurrDoc;

			if (wCurrDoc != null && wCurrDoc.IsLatest != 1 && !string.IsNullOrEmpty(wCurrDoc.Latest))
			{
				Log.Debug($"Get document profile for the latest version '{wCurrDoc.Latest}'");

				if (server == null)
					server = WServerMgr.Instance.Connect2DocServerByWObject(docObj, wCmd != null ? wCmd.ContextItems : null);

				latestDoc = server?.RestAgency.DocumentAgent.GetDocument(new WObject(wCurrDoc.Database, wCurrDoc.Latest));
			}
			if (latestDoc == null)
			{	
				IWDocument doc = docObj as IWDocument;
				if (server == null && doc != null)
					server = doc.Server;
				Prompt(wCmd, doc, server);
			}
			Log.TraceExit("Latest version for docId " + docObj.ID + " is " + latestDoc?.ID);
			return latestDoc;
		}

		/// <summary>
		/// Produces the virtual document for a new version. A document that is already virtual is
		/// returned as is with Success. Otherwise the document's server reserves a virtual version
		/// ID and a virtual document is built for strNewFileName. Its Type is cleared and its
		/// author placeholder is resolved.
		/// </summary>
		internal static void GetNewVerFileName(IWCommand wCmd, IWDocument wDoc, string strNewFileName, out IWDocument virtualDoc)
		{
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			virtualDoc = null;
			if (wCmd == null)
			{
				throw new ArgumentNullException("wCmd");
			}
			if (wDoc == null)
			{
				throw new ArgumentNullException("wDoc");
			}
			if (wDoc.IsVirtual)
			{
				virtualDoc = wDoc;
				wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Success;
				Log.TraceExit($"the current file has a virtual id {wDoc.VirtualID}, path : {wDoc.FilePath}");
			}
			else
			{
				try
				{
					string docId = string.Empty;
					IWWeldaVoServer iWWeldaVoServer = WServerMgr.Instance.Connect2DocServer(wDoc, null);
					if (iWWeldaVoServer == null)
					{
						wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Error;
						Log.Error("Unable to find the document " + wDoc.ID + "'s Server.");
						Log.TraceExit();
					}
					else
					{
						if (iWWeldaVoServer.Connected)
						{
							// Only a connected server reserves a version; otherwise docId stays
							// empty and the user is prompted below with Error status.
							docId = iWWeldaVoServer.RestAgency.DocumentAgent.GetVirtualVersion(wDoc);
						}

						if (!string.IsNullOrEmpty(docId))
						{
							virtualDoc = WDocumentManager.GetVirtualWDocumentFromID(wDoc, docId, strNewFileName, wCmd != null ? wCmd.Options : null);
							virtualDoc.Type = null;
							ReplaceUserID(wCmd, virtualDoc);
							wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Success;
							Log.TraceExit($"GetVirtualWDocumentFromID fileName: {strNewFileName}: return : newid : {docId}");
						}
						else
						{
							Prompt(wCmd, wDoc, iWWeldaVoServer);
							wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Error;
							Log.TraceExit($"fileName: {strNewFileName}: return : newid : {docId}");
						}
					}
				}
				catch (WebException e)
				{
					// Web failures and other failures go to separate command handlers; whatever
					// status they set is what the caller sees.
					wCmd.CheckWebException(e);
					Log.TraceExit();
				}
				catch (Exception e)
				{
					wCmd.CheckCommonException(e, "GetNewVerFileName");
					Log.TraceExit();
				}
			}
		}

		/// <summary>
		/// Offline counterpart of GetNewVerFileName: the version ID is built from the document
		/// number, e.g. DocNum 1234 gives "offline!1234.0". If a file already exists at the
		/// resulting path, virtualDoc is set back to null. The NotSupportedException is then caught
		/// and shown in the error box.
		/// </summary>
		internal static void GetPortableNewVerFileName(IWCommand wCmd, IWDocument wTempDoc, string strNewFileName, out IWDocument virtualDoc)
		{
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			virtualDoc = null;
			if (wCmd == null )
			{
				throw new ArgumentNullException("wCmd");
			}
			if (wTempDoc == null)
			{
				throw new ArgumentNullException("wTempDoc");
			}
			if (wTempDoc.IsVirtual)
			{
				virtualDoc = wTempDoc;
				wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Success;
				Log.TraceExit(string.Format("the current file has a virtual id {0}, path : {1}", wTempDoc.VirtualID, wTempDoc.FilePath));
			}
			else
			{
				try
				{
					string docId = "offline!#.0".Replace("#", wTempDoc.DocNum.ToString());
					//Create a new document in offline
					wTempDoc.VirtualID = docId;
					wTempDoc.IsVirtual = true;
					virtualDoc = WDocumentManager.GetVirtualWDocumentFromID(docId, wTempDoc, wCmd.Options);
					if (FileUtil.FileExists(virtualDoc.FilePath) == 1)
					{
						virtualDoc = null;
						throw new NotSupportedException("version to be created already exists in offline");
					}
					else
					{												
						// Type comes from the mapping of the document's own server and becomes
						// null when there is no server, mapping or match.
						var appType = wTempDoc.Server?.TypesMapping?.ItemByApp_Extension(wTempDoc.DocExtension);
						wTempDoc.Type = appType != null ? appType.ID : null;

						wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Success;
						Log.TraceExit(string.Format("GetVirtualWDocumentFromID fileName: {0}: return : newid : {1}", strNewFileName, docId));
					}					
				}
				catch (Exception e)
				{
                    WProdCloudLog.PublishException(ExceptionType.LOCAL_EXCEPTION, e, "Utilities::GetPortableNewVerFileName");
					using (new EnableThemingInScope(true))
					{
						iwErrorBox.Show(e, wCmd.ToString(), null, true);
					}
					Log.TraceExit();
				}
			}
		}

		/// <summary>
		/// Replaces errorMsg with localized text for the codes 400, 404, 409, 500 and 502, using an
		/// empty string when the resource is null. With no code, or any other code, errorMsg is
		/// returned unchanged, e.g. 403 keeps errorMsg and 404 gives W_DOC_404.
		/// </summary>
		internal static string GetDescriptionFromHttpError(int? lastErrorCode, string errorMsg)
        {
			string additionalDescr = errorMsg;
			if (!lastErrorCode.HasValue)
			{
				return additionalDescr;
			}
			if (lastErrorCode.HasValue)
			{
				switch (lastErrorCode.Value)
				{
					case 400:
						additionalDescr = (LocalizableResources.W_DOC_400 != null) ? LocalizableResources.W_DOC_400 : "";
						break;
					case 404:
						additionalDescr = (LocalizableResources.W_DOC_404 != null) ? LocalizableResources.W_DOC_404 : "";
						break;
					case 409:
						additionalDescr = (LocalizableResources.W_DOC_409 != null) ? LocalizableResources.W_DOC_409 : "";
						break;
					case 500:
						additionalDescr = (LocalizableResources.W_DOC_500 != null) ? LocalizableResources.W_DOC_500 : "";
						break;
					case 502:
						additionalDescr = (LocalizableResources.W_DOC_502 != null) ? LocalizableResources.W_DOC_502 : "";
						break;
				}
			}
			return additionalDescr;
		}

		/// <summary>
		/// Returns the current server version and passes the latest one out. When the current
		/// version is the latest, both are the same object. Otherwise the "Latest" ID must be
		/// present or MissingFieldException propagates to the caller. The latest version is then
		/// fetched through wDoc.Server and inherits the link data of the current one.
		/// </summary>
		internal static IWDocument GetWDocumentInfoFromServer(IWCommand wCmd, IWDocument wDoc, out IWDocument latestDoc)
		{
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			latestDoc = null;
			IWDocument curDoc = GetWDocumentInfoFromServer(wCmd, wDoc);
			if (curDoc == null)
			{
				return null;
            }
			if (curDoc.IsLatest == 1)
			{
				latestDoc = curDoc;
				Log.TraceExit();
				return latestDoc;
			}
			if (string.IsNullOrEmpty(curDoc.Latest))
			{
				throw new MissingFieldException("Latest");
			}
			latestDoc = wDoc.Server.RestAgency.DocumentAgent.GetDocument(new WObject(curDoc.Database, curDoc.Latest));
			latestDoc?.InheritiMangeLink(curDoc);
			Log.TraceExit();
			return curDoc;
		}

		/// <summary>
		/// Fetches the server copy of wDoc and gives it the input's link data and local FilePath.
		/// It returns null without touching the command status in three cases: a zero DocNum or
		/// VersionNumber, an empty ID, or a virtual document whose ID equals its VirtualID, which
		/// marks a reservation that has never been saved.
		/// </summary>
		internal static IWDocument GetWDocumentInfoFromServer(IWCommand wCmd, IWDocument wDoc)
		{
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			if (wCmd == null)
			{
				throw new ArgumentNullException("wCmd");
			}
			if (wDoc == null)
			{
				throw new ArgumentNullException("wDoc");
			}
			if (wDoc.DocNum == 0L || wDoc.VersionNumber == 0L || string.IsNullOrEmpty(wDoc.ID) 
				|| wDoc.IsVirtual && string.Compare(wDoc.ID, wDoc.VirtualID, StringComparison.OrdinalIgnoreCase) == 0)
			{
				Log.TraceExit("Unable to get document " + wDoc.ID + " from server.");
				return null;
			}
			// An offline server must reconnect: a non-zero HandleSnapConnect result, a null server
			// or a still-disconnected server sets Fail and returns null. A document with no server
			// skips this step.
			if (wDoc.Server != null && wDoc.Server.IsConnected != IWEnumConnectionMode.ONLINE)
			{
				IWWeldaVoServer iWWeldaVoServer = wDoc.Server;
				if (HandleSnapConnect(wCmd, ref iWWeldaVoServer) != 0L || iWWeldaVoServer == null || !iWWeldaVoServer.Connected)
				{
					wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Fail;
					Log.TraceExit("return : null, reason : no connection.");
					return null;
				}
			}
			// A missing version sets Error and raises ExecuteFailed with a localized message
			// naming the document as number plus name, so listeners learn of the failure even
			// though no exception is thrown.
			GetSelectedVersion(wCmd, wDoc, out IWDocument thisdoc);
			if (thisdoc == null)
			{
				wCmd.CommandExecuteStatus = IWCommandExecuteStatus.Error;
				Exception ex = new Exception(string.Format(LocalizableResources.E_GET_DOCUMENT, WDocumentManager.GetFormattedFileName(wDoc, wCmd.Options, IWEnumCaptionFormatType.numPLUSname)));
				object context = null;
				IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.statusTypeNoAction;
				wCmd.Fire_ExecuteFailed(ex, ref context, ref statusType);
				Log.TraceExit($"Unable to get document {wDoc.ID} from server");
				return null;
			}
			thisdoc.InheritiMangeLink(wDoc);
			thisdoc.FilePath = wDoc.FilePath;
			Log.TraceExit();
			return thisdoc;
		}

		/// <summary>
		/// Collects the objects under contextName that match objectSelType, trying the value's
		/// shapes in a fixed order. For MULTIPLE or NONE, an IWObjects is filtered item by item.
		/// Next, a single IWObject is accepted if it matches. For SINGLE, the first matching item
		/// of an IWObjects is taken, or a string is converted. Finally, ArrayList elements, whether
		/// objects or non-empty strings, are matched. It returns null when the key is absent or
		/// nothing matches.
		/// </summary>
		internal static IWObjects GetWObjectsFromContextItems(IWContextItems contextItems, string contextName, IWEnumSelectionType selecType, IWEnumObjectSelectionType objectSelType)
		{
			Log.TraceEnter(TracerItem.TRACE_LEVEL_VERBOSE);
			if (contextItems == null)
			{
				throw new ArgumentNullException("contextItems");
			}
			if (string.IsNullOrEmpty(contextName))
			{
				throw new ArgumentNullException("contextName");
			}
			IWObjects objects = null;
			object obj = contextItems.ObjectByName(contextName);
			if (obj == null)
			{
				return null;
			}
			if (selecType == IWEnumSelectionType.MULTIPLE || selecType == IWEnumSelectionType.NONE)
			{
				IWObjects objects2 = obj as IWObjects;
				if (objects2 != null)
				{
					foreach (object item in objects2)
					{
						// Each item must be an IWObject; the cast throws InvalidCastException for
						// any other element.
						IWObject wObjectByMatchingType = GetWObjectByMatchingType((IWObject)item, objectSelType);
						if (wObjectByMatchingType != null)
						{
							if (objects == null)
							{
								objects = new WObjects();
							}
							objects.AddItem(wObjectByMatchingType);
						}
					}
				}
			}
			// An empty filter result falls through, so an IWObjects with no matches can still
			// reach the later branches.
			if (objects != null)
			{
				Log.TraceExit();
				return objects;
			}
			IWObject iWObject = obj as IWObject;
			// The matching call only filters here: the original object is added, not the value
			// GetWObjectByMatchingType returns.
			if (iWObject != null && GetWObjectByMatchingType(iWObject, objectSelType) != null)
			{
				objects = new WObjects();
				objects.AddItem(iWObject);
				Log.TraceExit();
				return objects;
			}
			if (selecType == IWEnumSelectionType.SINGLE)
			{
				IWObjects objects3 = obj as IWObjects;
				if (objects3 != null)
				{
					{
						foreach (object item2 in objects3)
						{
							IWObject wObjectByMatchingType2 = GetWObjectByMatchingType((IWObject)item2, objectSelType);
							if (wObjectByMatchingType2 != null)
							{
								objects = new WObjects();
								objects.AddItem(wObjectByMatchingType2);
								Log.TraceExit();
								return objects;
							}
						}
					}
				}
				else if (obj is string)
				{
					IWObject wObjectFromString = GetWObjectFromString(obj, objectSelType);
					if (wObjectFromString != null)
					{
						objects = new WObjects();
						objects.AddItem(wObjectFromString);
						Log.TraceExit();
						return objects;
					}
				}
			}
			ArrayList arrayList = obj as ArrayList;
			if (arrayList != null)
			{
				for (int i = 0; i < arrayList.Count; i++)
				{
					IWObject iWObject2 = arrayList[i] as IWObject;
					if (iWObject2 == null && !string.IsNullOrEmpty(arrayList[i] as string))
					{
						iWObject2 = GetWObjectFromString(arrayList[i], objectSelType);
					}
					if (iWObject2 != null)
					{
						IWObject wObjectByMatchingType3 = GetWObjectByMatchingType(iWObject2, objectSelType);
						if (wObjectByMatchingType3 != null)
						{
							if (objects == null)
							{
								objects = new WObjects();
							}
							objects.AddItem(wObjectByMatchingType3);
							// With SINGLE the loop stops at the first match, so at most one
							// element is returned even if the list holds several matches.
							if (selecType == IWEnumSelectionType.SINGLE)
							{
								break;
							}
						}
					}
				}
			}
			Log.TraceExit();
			return objects;
		}
		#endregion


	}


}
