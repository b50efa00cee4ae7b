/*
 * Checks, before a save, save-as, new-version or unlock operation runs, whether the document's
 * local state conflicts with its state on the document server, and records the outcome. Execute
 * reads the requested operation and the selected document from the context items, sends them to
 * one detector per operation, and writes the chosen resolution and a reason string back into the
 * context. Each detector asks GetServerDocument for a bit-flag status built from the server copy.
 * It combines that status with local checkout and modification checks, then either returns a
 * resolution directly or asks the user through one of the prompt helpers. The instance carries
 * state between these steps: detectors set ConflictReason for Execute to publish, may set
 * CommandExecuteStatus to kResolveOffline, and GetServerDocument caches the server copy in
 * ServerDocument. Any exception ends in Execute's catch block, which reports it and returns -1.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using weldaVo.iwObjects;

using weldaVo.Common.Properties;

namespace weldaVo.iwCommands
{
	/// <summary>
	///     conflict resolution command class for Windows Desktop client
	/// </summary>
	[ProgId("weldaVo.iwCommands.WConflictResolutionCmd")]
	[Guid("5B442BFB-9A4E-4A6D-BF20-A88392F508EE")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[DefaultMember("Name")]
	public class WConflictResolutionCmd : WBaseCommand
	{
		#region Nested Types
		#region OnlineDocumentStatus
		/// <summary>
		/// Each flag records one fact about the server copy and is set by GetServerDocument.
		/// Detectors switch on the exact combined value, so a combination without a named member
		/// matches no case and falls through to the detector's final kResolutionOn.
		/// </summary>
		[Flags]
		private enum OnlineDocumentStatus
		{
			None = 0,
			Online = 1,
			LatestVersion = 2,
			Checkedout = 4,
			CheckedoutByMe = 8,  // used by self
			CheckedoutToThisMachine = 16, // used by other login sessions of self
			IntegratedCheckoutLocation = 32,

			/// <summary>
			/// Worked values: a document that is latest and checked out by the login user to this
			/// machine under the document root gives 1|2|4|8|16|32 = 63. Dropping
			/// IntegratedCheckoutLocation gives 31, also dropping CheckedoutToThisMachine gives 15,
			/// and a checkout by someone else gives 7. A mix such as 1|4|16 = 21 (this machine,
			/// another user) has no name here.
			/// </summary>
			IntegratedCheckedoutLatest = Online | LatestVersion | Checkedout | CheckedoutByMe | CheckedoutToThisMachine | IntegratedCheckoutLocation,
			NonIntegratedCheckedoutLatest = Online | LatestVersion | Checkedout | CheckedoutByMe | CheckedoutToThisMachine,
			RemoteCheckedoutLatest = Online | LatestVersion | Checkedout | CheckedoutByMe,
			OtherCheckedoutLatest = Online | LatestVersion | Checkedout,

			IntegratedCheckedoutNonLatest = Online | Checkedout | CheckedoutByMe | CheckedoutToThisMachine | IntegratedCheckoutLocation,
			NonIntegratedCheckedoutNonLatest = Online | Checkedout | CheckedoutByMe | CheckedoutToThisMachine,
			RemoteCheckedoutNonLatest = Online | Checkedout | CheckedoutByMe,
			OtherCheckedoutNonLatest = Online | Checkedout,

			CheckedinLatest = Online | LatestVersion,
			/// <summary>
			/// CheckedinNonLatest has the value 1, the same as Online, so any switch case labelled
			/// Online also catches a checked-in document whose server copy is not the latest.
			/// </summary>
			CheckedinNonLatest = Online,
		}

		#endregion
		#endregion
		#region Properties
		/// <summary>
		/// Reset at the start of every Execute and published to the context as
		/// "weldaVo.ConflictReason", even when empty.
		/// </summary>
		private string ConflictReason { get; set; }
		/// <summary>
		/// GetServerDocument fills this on first use and reuses it on later calls from the same
		/// instance. It is not keyed by document, so whatever it holds is returned again unless its
		/// IsLatest is -1. Because it is public, it can be set before Execute so that no server
		/// fetch is made.
		/// </summary>
		public IWDocument ServerDocument { get; set; } // associated document on DMS server

		#endregion
		#region Methods
		#region Public Methods
		/// <summary>Constructor</summary>
		public WConflictResolutionCmd() : base()
		{
			Name = "weldaVo.iwCommands.WConflictResolutionCmd";
		}

		/// <summary>
		///     execute command
		/// </summary>
		/// <returns> 0 success; non-zero failure. </returns>
		public override long Execute()
		{
			Log.TraceEnter();
			long lret = base.Execute();
			// A non-zero result from the base command is passed straight back, without touching
			// context items or the command status.
			if (lret != 0)
			{
				Log.TraceExit();
				return lret;
			}

			try
			{
				// kAttempted marks a run in progress. Detectors may overwrite it with
				// kResolveOffline, and only an untouched kAttempted is promoted to kExecuted after
				// the results are stored.
				CommandExecuteStatus = IWCommandExecuteStatus.kAttempted;
				// Throws when "weldaVo.SelectedCommand" is missing, which sends control to the
				// catch block and returns -1.
				IWEnumAttemptFileOperation op = GetAttemptFileOperation();
				IWDocument wdocLocal = null;
				// wdocLocal is the document found on this machine for the selection and may be
				// null even when wdocSelected is not. The detectors treat a null local document as
				// a conflict case of its own.
				IWDocument wdocSelected = GetSelectedDocument(op, out wdocLocal);
				if (wdocSelected == null)
				{
					throw new InvalidOperationException("failed to get selected document object from context items");
				}

				ConflictReason = string.Empty;
				// This starting value is what operations in the default branch, such as open or
				// check-out-save, publish: kResolutionOffline rather than kResolutionOn.
				IEnumConflictResolution res = IEnumConflictResolution.kResolutionOffline;
				switch (op)
				{
					case IWEnumAttemptFileOperation.kSaveAttempt:
					case IWEnumAttemptFileOperation.kAttemptSaveAs:
						res = DetectConflictOnSaveReplaceOriginal(wdocSelected, wdocLocal);
						break;
					case IWEnumAttemptFileOperation.kAttemptSaveAsNewVersion:
						// Only the local document is passed; the new-version detector finds the
						// original through the "weldaVo.OriginalDocument" context item.
						res = DetectConflictOnSaveAsNewVersion(wdocLocal);
						break;
					case IWEnumAttemptFileOperation.kAttemptSaveAsNewDoc:
						res = IEnumConflictResolution.kResolutionOn; // no need checking conflict
						break;
					case IWEnumAttemptFileOperation.kAttemptUnlock:
						res = DetectConflictOnUnlock(wdocSelected, wdocLocal);
						break;

					case IWEnumAttemptFileOperation.kAttemptCheckOutSave:
					case IWEnumAttemptFileOperation.kAttemptOpenFile:
					default:
						// use default behavior, do not check file operation conflict
						break;
				}

				// Only a result other than kResolutionOn is logged, so a clean save leaves no info
				// entry.
				if (res != IEnumConflictResolution.kResolutionOn)
				{
					Log.Info(string.Format("document {0} conflict resolution: {1}, reason: {2}",
											wdocSelected.ID, res, ConflictReason));
				}
				// Both items are written only on the success path; after an exception neither is
				// added.
				ContextItems.Add("weldaVo.ConflictResolution", res);
				ContextItems.Add("weldaVo.ConflictReason", ConflictReason);
				// A kResolveOffline set by a detector is kept here, so the command status shows an
				// offline server apart from a completed check.
				if (CommandExecuteStatus == IWCommandExecuteStatus.kAttempted)
				{
					CommandExecuteStatus = IWCommandExecuteStatus.kExecuted;
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.WindowsClient, ex, this.ToString());

				CommandExecuteStatus = IWCommandExecuteStatus.kNotExecuted;
				IWEnumCallbackStatusType status = IWEnumCallbackStatusType.kContinue;
				object theObject = null;
				// status starts as kContinue and is passed by reference to the ExecuteFailed
				// handlers. Its value after the call is not read, so the method returns -1
				// whatever a handler sets.
				Fire_ExecuteFailed(ex, ref theObject, ref status);

				// The "weldaVo.UnitTest" context item suppresses the modal error box so tests do
				// not block; the prompt helpers use the same check.
				if (ContextItems?.ObjectByName("weldaVo.UnitTest") == null)
				{
					// Theming is enabled only for the lifetime of the error box and is released
					// when the using block ends.
					using (var t = new EnableThemingInScope(true))
					{
						iwErrorBox.Show(ex, ToString(), null, true);
					}
				}

				Log.TraceExit();
				return -1;
			}
			Log.TraceExit();
			return 0;
		}
		#endregion
        #region Detect Conflicts

        /// <summary>
        /// detect conflict on save (replace original) or save as (also replace original)
        /// </summary>
        /// <param name="wdocSelected"></param>
        /// <param name="wdocLocal"></param>
        /// <returns></returns>
        private IEnumConflictResolution DetectConflictOnSaveReplaceOriginal(IWDocument wdocSelected, IWDocument wdocLocal)
		{
			// Execute has already rejected a null selection, so this check matters only for direct
			// calls.
			if (wdocSelected == null)
			{
				throw new ArgumentNullException("wdocSelected");
			}

			// No local copy exists for the selection, so the user only acknowledges. The result is
			// kResolutionCloseCheckin whether or not the prompt is shown.
			if (wdocLocal == null)
			{
				ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_SAVE_STATUS_LOCALUNLOCK);
				return PromptWithFixedResolution(wdocSelected, LocalizableResources.CONFLICT_SAVE_STATUS_LOCALUNLOCK,
								IEnumConflictResolution.kResolutionCloseCheckin);
			}

			// A virtual local document has no server counterpart yet, so the save goes ahead
			// without a server lookup.
			if (wdocLocal.IsVirtual == true)
			{
				// new DOC, SaveAs New (new DOC), new VER create offline, etc., no conflict
				return IEnumConflictResolution.kResolutionOn;
			}

			IWWeldaVoServer wserver = null;
			OnlineDocumentStatus onlineStatus;
			// GetServerDocument returns null for two reasons, told apart by the server it hands
			// back.
			IWDocument wdocServer = GetServerDocument(wdocLocal, out wserver, out onlineStatus);
			if (wdocServer == null)
			{
				// A null server or a connection that is not online counts as offline: it is
				// reported without a dialog and flagged with kResolveOffline. A connected server
				// that returns no document is treated as lack of access and offers a new document
				// or cancel.
				if (wserver == null || wserver.IsConnected != IWEnumConnectionMode.kOnline)
				{
					CommandExecuteStatus = IWCommandExecuteStatus.kResolveOffline;
					ConflictReason = LocalizableResources.CONFLICTREASON_SERVER_OFFLINE;
					return IEnumConflictResolution.kResolutionOffline;
				}

				ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_NOACCESS);
				return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_NOACCESS,
									IEnumConflictResolution.kResolutionAsNewDocument,
									IEnumConflictResolution.kResolutionCloseCheckin);
			}

			bool isLocalModified;
			bool isServerModified;
			// localModified comes from WPortableManager, and serverModified from the edit-date
			// comparison.
			DetectModifiedDocument(wdocLocal, wdocServer, out isLocalModified, out isServerModified);
			
			// Four cases by local state: modified and checked out, modified only, checked out
			// only, and neither; the last returns kResolutionOn. IsCheckedOut here is the local
			// document's flag, while each switch uses the status read from the server copy.
			if (isLocalModified == true && wdocLocal.IsCheckedOut == true)
			{
				// server is online, local doc is modified and checked out
				switch (onlineStatus)
				{
					case OnlineDocumentStatus.NonIntegratedCheckedoutNonLatest:
					case OnlineDocumentStatus.NonIntegratedCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_NONINTEGRATED);
						return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_NONINTEGRATED,
										IEnumConflictResolution.kResolutionAsNewDocument,
										IEnumConflictResolution.kResolutionAsNewVersion,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.RemoteCheckedoutNonLatest:
					case OnlineDocumentStatus.RemoteCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_REMOTE);
						return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_REMOTE,
										IEnumConflictResolution.kResolutionAsNewDocument,
										IEnumConflictResolution.kResolutionAsNewVersion,
										IEnumConflictResolution.kResolutionCloseCheckin);

					// Another user holds the checkout, so saving as a new version is not offered,
					// only a new document or cancel.
					case OnlineDocumentStatus.OtherCheckedoutNonLatest:
					case OnlineDocumentStatus.OtherCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_OTHERUSER);
						return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_OTHERUSER,
			                                        IEnumConflictResolution.kResolutionAsNewDocument,
														IEnumConflictResolution.kResolutionCloseCheckin);

					// Online here also covers checked-in non-latest (value 1). In either case a
					// prompt appears only when the edit dates differ; otherwise the break leads to
					// kResolutionOn.
					case OnlineDocumentStatus.Online:
					case OnlineDocumentStatus.CheckedinLatest:
						if (isServerModified == true)
						{
							ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_UPDATED);
							return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_UPDATED,
											IEnumConflictResolution.kResolutionAsNewDocument,
											IEnumConflictResolution.kResolutionAsNewVersion,
											IEnumConflictResolution.kResolutionCloseCheckin);
						}
						break;

					// None arrives when GetServerDocument reset the status because the server
					// named another latest version. It returns offline without prompting but with
					// a reason text.
					case OnlineDocumentStatus.None:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_MISSING_ONLINESTATUS);
					    return IEnumConflictResolution.kResolutionOffline;
					}
			}
			else if (isLocalModified == true)
			{
				switch (onlineStatus)
				{
					case OnlineDocumentStatus.NonIntegratedCheckedoutNonLatest:
					case OnlineDocumentStatus.NonIntegratedCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_OFFLINE_NONINTEGRATED);
						return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_OFFLINE_NONINTEGRATED,
			                                           IEnumConflictResolution.kResolutionAsNewDocument,
														IEnumConflictResolution.kResolutionAsNewVersion,
														IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.RemoteCheckedoutNonLatest:
					case OnlineDocumentStatus.RemoteCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_OFFLINE_REMOTE);
						return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_OFFLINE_REMOTE,
			                                           IEnumConflictResolution.kResolutionAsNewDocument,
														IEnumConflictResolution.kResolutionAsNewVersion,
														IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.OtherCheckedoutNonLatest:
					case OnlineDocumentStatus.OtherCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_OFFLINE_OTHERUSER);
						return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_OFFLINE_OTHERUSER,
			                                            IEnumConflictResolution.kResolutionAsNewDocument,
														IEnumConflictResolution.kResolutionCloseCheckin);

					// Unlike the checked-out branch, CheckedinLatest prompts only on a server-side
					// change, while Online (checked in, not latest, value 1) below prompts every
					// time.
					case OnlineDocumentStatus.CheckedinLatest:
						if(isServerModified == true)
						{
							ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_OFFLINE_UPDATE);
							return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_OFFLINE_UPDATE,
											IEnumConflictResolution.kResolutionAsNewDocument,
											IEnumConflictResolution.kResolutionAsNewVersion,
											IEnumConflictResolution.kResolutionCloseCheckin);
						}
						break;

					case OnlineDocumentStatus.Online:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_OFFLINE_UPDATE);
						return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_OFFLINE_UPDATE,
			                                        IEnumConflictResolution.kResolutionAsNewDocument,
													IEnumConflictResolution.kResolutionAsNewVersion,
													IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.None:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_MISSING_ONLINESTATUS);
					    return IEnumConflictResolution.kResolutionOffline;
					}
			}
			else if (wdocLocal.IsCheckedOut == true)
			{
				switch (onlineStatus)
				{
					case OnlineDocumentStatus.NonIntegratedCheckedoutNonLatest:
					case OnlineDocumentStatus.NonIntegratedCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_STATUS_NONINTEGRATED);
						return PromptWithFixedResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_STATUS_NONINTEGRATED,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.RemoteCheckedoutNonLatest:
					case OnlineDocumentStatus.RemoteCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_STATUS_REMOTE);
						return PromptWithFixedResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_STATUS_REMOTE,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.OtherCheckedoutNonLatest:
					case OnlineDocumentStatus.OtherCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_STATUS_OTHERUSER);
						return PromptWithFixedResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_STATUS_OTHERUSER,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.Online:
					case OnlineDocumentStatus.CheckedinLatest:
						if(isServerModified == true)
						{
							ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_SAVE_STATUS_UPDATE);
							return PromptWithFixedResolution(wdocLocal, LocalizableResources.CONFLICT_SAVE_STATUS_UPDATE,
											IEnumConflictResolution.kResolutionCloseCheckin);
						}
						break;

					case OnlineDocumentStatus.None:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_MISSING_ONLINESTATUS);
					    return IEnumConflictResolution.kResolutionOffline;
				}
			}
			return IEnumConflictResolution.kResolutionOn;
		}

		/// <summary>
		/// detect conflict on save as to a new version
		/// </summary>
		/// <param name="wdocLocal"></param>
		/// <returns></returns>
		private IEnumConflictResolution DetectConflictOnSaveAsNewVersion(IWDocument wdocLocal)
		{
			if (wdocLocal == null)
			{
				throw new ArgumentNullException("wdocLocal");
			}

			// Only a virtual document of type kVirtualDocSaveAsNewVersion is checked; anything
			// else proceeds with kResolutionOn.
			if(wdocLocal.IsVirtual == false || wdocLocal.VirtualDocumentType != IWEnumVirtualDocumentType.kVirtualDocSaveAsNewVersion)
			{
				return IEnumConflictResolution.kResolutionOn;
			}

			// check now, used to determine read-only
			IWDocument wdocOriginal = GetOriginalDocument(wdocLocal);
			// A missing or non-document "weldaVo.OriginalDocument" item throws, which Execute
			// turns into -1 with an error box.
			if (wdocOriginal == null)
			{
				throw new InvalidOperationException(string.Format("missing original document for offline new version: {0}", wdocLocal.VirtualID));
			}

			IWWeldaVoServer wserver = null;
			OnlineDocumentStatus onlineStatus;
			// The server status is taken for the original, because the offline new version has no
			// server record of its own.
			IWDocument wdocServer = GetServerDocument(wdocOriginal, out wserver, out onlineStatus);
			if (wdocServer == null)
			{
				if (wserver == null || wserver.IsConnected != IWEnumConnectionMode.kOnline)
				{
					CommandExecuteStatus = IWCommandExecuteStatus.kResolveOffline;
					ConflictReason = LocalizableResources.CONFLICTREASON_SERVER_OFFLINE;
					return IEnumConflictResolution.kResolutionOffline;
				}

				ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_NOACCESS);
				return PromptForResolution(wdocLocal, LocalizableResources.CONFLICT_NEWVERSION_NOACCESS,
									IEnumConflictResolution.kResolutionAsNewDocument,
									IEnumConflictResolution.kResolutionCloseCheckin);
			}

			// Branches on the original's local checkout flag. Every case offers
			// kResolutionAsNewVersion except when another user holds the checkout, where only a
			// new document or cancel remain.
			if (wdocOriginal.IsCheckedOut == true)
			{
				switch (onlineStatus)
				{
					case OnlineDocumentStatus.NonIntegratedCheckedoutNonLatest:
					case OnlineDocumentStatus.NonIntegratedCheckedoutLatest:
						// The reason text names the local new-version document while the dialog
						// names the original, so the two strings can describe different documents.
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_NONINTEGRATED);
						return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_NONINTEGRATED,
										IEnumConflictResolution.kResolutionAsNewVersion,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.RemoteCheckedoutNonLatest:
					case OnlineDocumentStatus.RemoteCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_REMOTE);
						return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_REMOTE,
										IEnumConflictResolution.kResolutionAsNewVersion,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.OtherCheckedoutNonLatest:
					case OnlineDocumentStatus.OtherCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_OTHERUSER);
						return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_OTHERUSER,
			                                            IEnumConflictResolution.kResolutionAsNewDocument,
			                                            IEnumConflictResolution.kResolutionCloseCheckin);

					// The server shows the original as checked in although it is checked out
					// locally; the user may still save as a new version or cancel.
					case OnlineDocumentStatus.Online:
					case OnlineDocumentStatus.CheckedinLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_UNLOCK);
						return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_UNLOCK,
										IEnumConflictResolution.kResolutionAsNewVersion,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.None:
						ConflictReason = FillinMessage(wdocOriginal, LocalizableResources.CONFLICTREASON_MISSING_ONLINESTATUS);
					    return IEnumConflictResolution.kResolutionOffline;
				}
			}
			else
			{
				// Online (checked in, not latest) has no case in this switch, so that state ends
				// in kResolutionOn.
				switch (onlineStatus)
                {
                    case OnlineDocumentStatus.NonIntegratedCheckedoutNonLatest:
                    case OnlineDocumentStatus.NonIntegratedCheckedoutLatest:
                        ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_OFFLINE_NONINTEGRATED);
                        return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_OFFLINE_NONINTEGRATED,
                            IEnumConflictResolution.kResolutionAsNewVersion,
							IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.RemoteCheckedoutNonLatest:
					case OnlineDocumentStatus.RemoteCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_OFFLINE_REMOTE);
						return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_OFFLINE_REMOTE,
										IEnumConflictResolution.kResolutionAsNewVersion,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.OtherCheckedoutNonLatest:
					case OnlineDocumentStatus.OtherCheckedoutLatest:
						ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_OFFLINE_OTHERUSER);
						return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_OFFLINE_OTHERUSER,
										IEnumConflictResolution.kResolutionAsNewDocument,
										IEnumConflictResolution.kResolutionCloseCheckin);

					case OnlineDocumentStatus.CheckedinLatest:
						{
							bool wdocOriginalEditDate;
							bool wdocServerIsUpdated;
							// Only the server flag is used here; the local flag, which compares
							// the virtual document, is ignored.
							DetectModifiedDocument(wdocLocal, wdocServer, out wdocOriginalEditDate, out wdocServerIsUpdated);
							if (wdocServerIsUpdated == true)
							{
								ConflictReason = FillinMessage(wdocLocal, LocalizableResources.CONFLICTREASON_NEWVERSION_OFFLINE_UPDATE);
								return PromptForResolution(wdocOriginal, LocalizableResources.CONFLICT_NEWVERSION_OFFLINE_UPDATE,
											IEnumConflictResolution.kResolutionAsNewVersion,
											IEnumConflictResolution.kResolutionCloseCheckin);
							}

						}
						break;

					case OnlineDocumentStatus.None:
						ConflictReason = FillinMessage(wdocOriginal, LocalizableResources.CONFLICTREASON_MISSING_ONLINESTATUS);
						return IEnumConflictResolution.kResolutionOffline;
				}
			}

			return IEnumConflictResolution.kResolutionOn;
		}

		/// <summary>
		/// detect conflict on unlock
		/// </summary>
		/// <param name="wdocSelected"></param>
		/// <param name="wdocLocal"></param>
		/// <returns></returns>
		private IEnumConflictResolution DetectConflictOnUnlock(IWDocument wdocSelected, IWDocument wdocLocal)
		{
			// A virtual selection has no server copy to compare with, so unlock returns offline
			// without any server call. wdocSelected is not null-checked because Execute rejects
			// null first.
			if (wdocSelected.IsVirtual == true)
			{
				return IEnumConflictResolution.kResolutionOffline;
			}

			IWWeldaVoServer wserver = null;
			OnlineDocumentStatus onlineStatus;
			IWDocument wdocServer = GetServerDocument(wdocSelected, out wserver, out onlineStatus);
			if (wdocServer == null)
			{
				if (wserver == null || wserver.IsConnected != IWEnumConnectionMode.kOnline)
				{
					CommandExecuteStatus = IWCommandExecuteStatus.kResolveOffline;
					ConflictReason = LocalizableResources.CONFLICTREASON_SERVER_OFFLINE;
					return IEnumConflictResolution.kResolutionOffline;
				}

				ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_UNLOCK_NOACCESS);
				return PromptWithFixedResolution(wdocSelected, LocalizableResources.CONFLICT_UNLOCK_NOACCESS,
									IEnumConflictResolution.kResolutionCloseCheckin);
			}

			// The non-integrated states (31 and 29) and unnamed mixes have no case here and fall
			// through to kResolutionOn.
			switch (onlineStatus)
			{
				case OnlineDocumentStatus.IntegratedCheckedoutNonLatest:
				case OnlineDocumentStatus.IntegratedCheckedoutLatest:
					// Checked out into the document root but no local copy was found: the user
					// chooses to continue (kResolutionOn) or cancel.
					if (wdocLocal == null)
					{
						ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_UNLOCK_INTEGRATED_MISSING);
						return PromptForResolution(wdocSelected, LocalizableResources.CONFLICT_UNLOCK_INTEGRATED_MISSING,
										IEnumConflictResolution.kResolutionOn,
										IEnumConflictResolution.kResolutionCloseCheckin);
					}

					bool isLocalModified;
					bool isServerModified;
					DetectModifiedDocument(wdocLocal, wdocServer, out isLocalModified, out isServerModified);

					if (isLocalModified == true)
					{
						ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_UNLOCK_INTEGRATED);
						return PromptForResolution(wdocSelected, LocalizableResources.CONFLICT_UNLOCK_INTEGRATED,
										IEnumConflictResolution.kResolutionOn,
										IEnumConflictResolution.kResolutionCloseCheckin);
					}
					// An integrated checkout with no local changes unlocks without a prompt.
					break;

				case OnlineDocumentStatus.RemoteCheckedoutNonLatest:
				case OnlineDocumentStatus.RemoteCheckedoutLatest:
					ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_UNLOCK_REMOTE);
					return PromptForResolution(wdocSelected, LocalizableResources.CONFLICT_UNLOCK_REMOTE,
			                                    IEnumConflictResolution.kResolutionOn,
												IEnumConflictResolution.kResolutionCloseCheckin);

				case OnlineDocumentStatus.OtherCheckedoutNonLatest:
				case OnlineDocumentStatus.OtherCheckedoutLatest:
					ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_UNLOCK_OTHERUSER);
					// A user allowed kCheckInModify gets the power-user prompt, which can
					// continue; other users can only acknowledge and cancel.
					if (wdocSelected.IsOperationAllowed(IWEnumFileOperation.kCheckInModify) == false)
					{
						return PromptWithFixedResolution(wdocSelected, LocalizableResources.CONFLICT_UNLOCK_OTHERUSER,
									IEnumConflictResolution.kResolutionCloseCheckin);
					}

					return PromptForResolution(wdocSelected, LocalizableResources.CONFLICT_UNLOCK_POWERUSER,
									IEnumConflictResolution.kResolutionOn,
									IEnumConflictResolution.kResolutionCloseCheckin);

				// The server shows no checkout, so there is nothing to unlock and only an
				// acknowledgement is shown.
				case OnlineDocumentStatus.Online:
				case OnlineDocumentStatus.CheckedinLatest:
					ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_UNLOCK_UNLOCK);
					return PromptWithFixedResolution(wdocSelected, LocalizableResources.CONFLICT_UNLOCK_UNLOCK,
										IEnumConflictResolution.kResolutionCloseCheckin);

				case OnlineDocumentStatus.None:
					ConflictReason = FillinMessage(wdocSelected, LocalizableResources.CONFLICTREASON_MISSING_ONLINESTATUS);
				    return IEnumConflictResolution.kResolutionOffline;
			}

			return IEnumConflictResolution.kResolutionOn;
        }
        #endregion
        #region Resolve Conflicts
        /// <summary>
        ///     prompt and get user resolution of the save conflict of save edited or save as to
        /// </summary>
        /// <param name="wdoc"> conflict document </param>
        /// <param name="message"> resolution prompt message </param>
        /// <param name="button1"> button 1 conflict resolution </param>
        /// <param name="button2"> button 2 conflict resolution </param>
        /// <returns> selected conflict resolution </returns>
        private IEnumConflictResolution PromptForResolution(IWDocument wdoc, string message,
															IEnumConflictResolution button1, IEnumConflictResolution button2)
		{
			// Runs without UI or in tests return kResolutionCloseCheckin without showing anything,
			// so automated runs resolve as cancel.
			if (IsUIVisible == false || ContextItems.ObjectByName("weldaVo.UnitTest") != null)
			{
				return IEnumConflictResolution.kResolutionCloseCheckin;
			}

			IEnumConflictResolution res;
			// The third button is hidden. OK and Yes map to button1 and No to button2. Any other
			// result, Cancel included, reaches the default and throws, which Execute reports as a
			// failure.
			DialogResult dr = Prompt(FillinMessage(wdoc, message), true, GetButtonText(button1), true,
									GetButtonText(button2), false, null);
			switch (dr)
			{
				case DialogResult.OK:
				case DialogResult.Yes:
					res = button1;
					break;

				case DialogResult.No:
					res = button2;
					break;

				default:
					throw new ArgumentOutOfRangeException(string.Format("not supported user selection: {0}", dr));
			}
			return res;
		}

		/// <summary>
		///     prompt and get user resolution of the save conflict of save edited or save as to
		/// </summary>
		/// <param name="wdoc"> conflict document </param>
		/// <param name="message"> resolution prompt message </param>
		/// <param name="button1"> button 1 conflict resolution </param>
		/// <param name="button2"> button 2 conflict resolution </param>
		/// <param name="button3"> button 3 conflict resolution </param>
		/// <returns> selected conflict resolution </returns>
		private IEnumConflictResolution PromptForResolution(IWDocument wdoc, string message,
															IEnumConflictResolution button1, IEnumConflictResolution button2,
															IEnumConflictResolution button3)
		{
			if (IsUIVisible == false || ContextItems.ObjectByName("weldaVo.UnitTest") != null)
			{
				return IEnumConflictResolution.kResolutionCloseCheckin;
			}

			IEnumConflictResolution res;
			// Cancel maps to button3. For example, a prompt built with AsNewDocument, AsNewVersion
			// and CloseCheckin returns kResolutionCloseCheckin when the dialog returns Cancel.
			DialogResult dr = Prompt(FillinMessage(wdoc, message), true, GetButtonText(button1), true,
									GetButtonText(button2), true, GetButtonText(button3));
			switch (dr)
			{
				case DialogResult.OK:
				case DialogResult.Yes:
					res = button1;
					break;

				case DialogResult.No:
					res = button2;
					break;

				case DialogResult.Cancel:
					res = button3;
					break;

				default:
					throw new ArgumentOutOfRangeException(string.Format("not supported user selection: {0}", dr));
			}
			return res;
		}

		/// <summary>
		/// prompt and get user acknowledgement
		/// </summary>
		/// <param name="wdoc"></param>
		/// <param name="message"></param>
		/// <param name="resolution"></param>
		/// <returns></returns>
		private IEnumConflictResolution PromptWithFixedResolution(IWDocument wdoc, string message, IEnumConflictResolution resolution)
		{
			// The suppressed path returns kResolutionCloseCheckin rather than the resolution
			// argument; every caller here passes kResolutionCloseCheckin, so both paths agree.
			if (IsUIVisible == false || ContextItems.ObjectByName("weldaVo.UnitTest") != null)
			{
				return IEnumConflictResolution.kResolutionCloseCheckin;
			}

			// The dialog result is ignored: with a single OK button, the given resolution is
			// returned however the dialog closes.
			Prompt(FillinMessage(wdoc, message), true, "OK", false, null, false, null);
			return resolution;
		}

		/// <summary>
		/// show the conflict prompt dialog
		/// </summary>
		/// <param name="message"></param>
		/// <param name="button1Visible"></param>
		/// <param name="button1Text"></param>
		/// <param name="button2Visible"></param>
		/// <param name="button2Text"></param>
		/// <param name="button3Visible"></param>
		/// <param name="button3Text"></param>
		/// <returns></returns>
		private DialogResult Prompt(string message, bool button1Visible, string button1Text,
									bool button2Visible, string button2Text, bool button3Visible, string button3Text)
		{
			DialogResult result;
			// The theming scope is disposed as soon as the dialog returns, so it covers only the
			// message box.
			using (new EnableThemingInScope(true))
			{
				result = iwMessageBox.Show(message, button1Visible, button1Text, button2Visible, button2Text, button3Visible, button3Text);
			}
			return result;
		}
		#endregion
		#region Get resources
		/// <summary>
		///     get the file operation need conflict resolution
		/// </summary>
		/// <returns> attempt file operation </returns>
		private IWEnumAttemptFileOperation GetAttemptFileOperation()
		{
			// This item is required; without it the method throws and Execute returns -1.
			object o = ContextItems.ObjectByName("weldaVo.SelectedCommand");
			if (o== null)
			{
				throw new InvalidOperationException(string.Format("missing context item {0}", "weldaVo.SelectedCommand"));
			}
			// A boxed enum is used directly. Any other value goes through Convert.ToInt32, so an
			// int or a numeric string is accepted, while a non-numeric string throws and ends
			// Execute with -1.
			return o is IWEnumAttemptFileOperation ? (IWEnumAttemptFileOperation)o : (IWEnumAttemptFileOperation)Convert.ToInt32(o);
		}

		/// <summary>
		/// get conflict related information
		/// </summary>
		/// <param name="wdoc"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		private string FillinMessage(IWDocument wdoc, string message)
		{
			// With no document, the %doc% placeholder is simply removed.
			if (wdoc == null)
			{
				return message.Replace("%doc%", "");
			}

			// Without a description, the label is built from number, version and database. For
			// example, DocNum 123, version 2 and database DB give "(#123v2<DB>)".
			if (string.IsNullOrEmpty(wdoc.Description) == true)
			{
				return message.Replace("%doc%", string.Format("(#{0}v{1}<{2}>)", wdoc.DocNum, wdoc.VersionNumber, wdoc.Database));
			}

			string desc = wdoc.Description;
			// Descriptions longer than 50 characters are cut to 47 plus "...". A 60-character
			// description becomes exactly 50 characters; one of 50 stays as is.
			int offsetMax = 50;
			if (desc.Length > offsetMax)
			{
				desc = desc.Substring(0, offsetMax - 3) + "...";
			}

			return message.Replace("%doc%", string.Format("(#{0}v{1} \"{2}\")", wdoc.DocNum, wdoc.VersionNumber, desc));
		}

		/// <summary>
		/// get button title
		/// </summary>
		/// <param name="resolution"></param>
		/// <returns></returns>
		private string GetButtonText(IEnumConflictResolution resolution)
		{
			string text = string.Empty;
			// Maps each resolution a prompt can offer to its button label. kResolutionCloseCheckin
			// is shown with the cancel label, and any resolution not listed throws.
			switch (resolution)
			{
				case IEnumConflictResolution.kResolutionAsNewDocument:
					text = LocalizableResources.IDS_BUTTON_ASNEWDOCUMENT;
					break;

				case IEnumConflictResolution.kResolutionAsNewVersion:
					text = LocalizableResources.IDS_BUTTON_ASNEWVERSION;
					break;

				case IEnumConflictResolution.kResolutionCloseCheckin:
					text = LocalizableResources.IDS_BUTTON_CANCEL;
					break;

				case IEnumConflictResolution.kResolutionOn:
					text = LocalizableResources.IDS_BUTTON_OK;
					break;

				case IEnumConflictResolution.kResolutionOff:
					text = LocalizableResources.IDS_BUTTON_DISCARD;
					break;

				default:
					throw new ArgumentOutOfRangeException(string.Format("no text matching resolution: {0}", resolution));
			}
			return text;
		}

		/// <summary>
		/// get server document and status
		/// </summary>
		/// <param name="wdocLocal"></param>
		/// <param name="wserver"></param>
		/// <param name="onlineStatus"></param>
		/// <returns></returns>
		private IWDocument GetServerDocument(IWDocument wdocLocal, out IWWeldaVoServer wserver, out OnlineDocumentStatus onlineStatus)
		{
			// Starting at None means every early null return leaves the status at None.
			onlineStatus = OnlineDocumentStatus.None;
			// wserver is handed back through the out parameter even when unusable, so callers can
			// tell an offline server from missing access.
			wserver = WServerMgr.Instance.Connect2DocServerByWObject(wdocLocal, ContextItems);
			if (wserver == null || wserver.IsConnected != IWEnumConnectionMode.kOnline)
			{
				return null;
			}

			IWDocument wdocServer = ServerDocument;
            // The server is asked again only when nothing is cached or the cached copy's IsLatest
            // is -1.
            if (wdocServer == null || wdocServer.IsLatest == -1)
            {
				wdocServer = wserver.RestAgency.DocumentAgent.GetDocument(wdocLocal);
				ServerDocument = wdocServer; // cache it to allow others to access
            }
			if (wdocServer == null)
			{
				return null;
			}

			onlineStatus  |= OnlineDocumentStatus.Online;
			if (wdocServer.IsCheckedOut == true)
			{
				onlineStatus |= OnlineDocumentStatus.Checkedout;
				// A case-insensitive match of in_use_by against the login user ID sets
				// CheckedoutByMe.
				if (string.Compare(wdocServer.in_use_by, wserver.LoginUserID, true) == 0)
				{
					onlineStatus |= OnlineDocumentStatus.CheckedoutByMe;
				}

				// CheckedoutToThisMachine can be set without CheckedoutByMe.
				// IntegratedCheckoutLocation also needs the checkout path to start with the
				// document root, ignoring case.
				if (wdocServer.IsCheckedout2CurrentLocation == true)
				{
					onlineStatus |= OnlineDocumentStatus.CheckedoutToThisMachine;
					string sysWorkFolder = SysWorkFolder.DocumentRoot;
					if (wdocServer.checkout_path.StartsWith(sysWorkFolder, StringComparison.OrdinalIgnoreCase) == true)
					{
						onlineStatus |= OnlineDocumentStatus.IntegratedCheckoutLocation;
					}
				}
			}

			// 0 leaves LatestVersion clear and 1 sets it. Any other value sets it only when the
			// Latest string is empty; otherwise the whole status becomes None, dropping even
			// Online, and every detector maps None to kResolutionOffline.
			switch (wdocServer.IsLatest)
			{
				case 0:
					break;

				case 1:
					onlineStatus |= OnlineDocumentStatus.LatestVersion;
					break;

				default:
                    if (string.IsNullOrEmpty(wdocServer.Latest) == true)
					{
						onlineStatus |= OnlineDocumentStatus.LatestVersion;
					}
					else
					{
						onlineStatus = OnlineDocumentStatus.None;
					}
					break;
			}

			return wdocServer;
		}

		/// <summary>
		/// get original document associated with the Save As New Version offline document
		/// </summary>
		/// <param name="wdocOffline"></param>
		/// <returns></returns>
		private IWDocument GetOriginalDocument(IWDocument wdocOffline)
		{
			// The result comes only from the "weldaVo.OriginalDocument" context item and is null
			// when that item is absent or not an IWDocument.
			return ContextItems.ObjectByName("weldaVo.OriginalDocument") as IWDocument;
		}

		/// <summary>
		///     get selected document object
		/// </summary>
		/// <param name="op"> </param>
		/// <param name="wdocLocal"> </param>
		/// <returns> </returns>
		private IWDocument GetSelectedDocument(IWEnumAttemptFileOperation op, out IWDocument wdocLocal)
		{
			IWDocument wdocSelected = null;
			wdocLocal = null;

			// Save operations try three sources in turn and keep the first non-null: the local
			// file path, the selected object as a document, then the selected object resolved by
			// ID. Other operations skip the local file.
			switch (op)
			{
				case IWEnumAttemptFileOperation.kAttemptSaveAs:
				case IWEnumAttemptFileOperation.kAttemptSaveAsNewDoc:
				case IWEnumAttemptFileOperation.kAttemptSaveAsNewVersion:
				case IWEnumAttemptFileOperation.kSaveAttempt:
					if ((wdocSelected = GetSelectedDocumentByLocalFile()) == null) // from: localfile
					{
						if ((wdocSelected = GetSelectedDocumentByWObject()) == null) // from: selected W object
						{
							wdocSelected = GetSelectedDocumentByObjectID(); // from: selected document id (re-fetch)
						}
					}
					break;

				default: // for unlock, and operations not from this command
					if ((wdocSelected = GetSelectedDocumentByWObject()) == null) // from: selected W object
					{
						wdocSelected = GetSelectedDocumentByObjectID(); // from: selected document id
					}
					break;
			}

			// assign wdocLocal according to wdocSelected
			if (wdocSelected != null)
			{
				if (string.IsNullOrEmpty(wdocSelected.FilePath) == false)
				{
					wdocLocal = WDocumentManager.GetWObjectFromPath(wdocSelected.FilePath);
				}
				else
				{
					IWDocument wdocTemp = WDocumentManager.GetWDocumentFromID(wdocSelected.ID, this.Options );
					if (wdocTemp != null && wdocTemp.IsVirtual == false)
					{
						wdocLocal = wdocTemp;
					}
				}
			}

			return wdocSelected;
		}

		/// <summary>
		///     try to get selected document object from "iwMain.SelectedWObject" by using database document Id
		/// </summary>
		/// <returns> </returns>
		private IWDocument GetSelectedDocumentByObjectID()
		{
			object selected = ContextItems.ObjectByName("weldaVo.SelectedWObject"); // sometimes could be passed in as a document name string
			if (selected == null)
			{
				return null;
			}

			// Three shapes are accepted: a document returned as is, an object with an ID looked up
			// for partial info, or a string used as the ID.
			if (selected is IWDocument)
			{
				return selected as IWDocument;
			}

			// An object whose ID lookup returns null falls through to the string step, which
			// yields null because the item is not a string.
			IWObject wobject = selected as IWObject;
			if (wobject != null && string.IsNullOrEmpty(wobject.ID) == false)
			{
				IWDocument wdoc = WDocumentManager.GetPartialDocumentInfoFromID(wobject.ID);
                if (wdoc != null)
				{
					return wdoc;
				}
			}

			// the string is supposted to be <database>:<docnum>
			string str = selected as string;
			if (string.IsNullOrEmpty(str))
			{
				return null;
			}

			return WDocumentManager.GetPartialDocumentInfoFromID(str); // may still return null, don't throw
		}

		/// <summary>
		///     try to get selected document object by using local file path
		/// </summary>
		/// <returns> selected document object </returns>
		private IWDocument GetSelectedDocumentByLocalFile()
		{
			object selected = ContextItems.ObjectByName("weldaVo.Local.FileFullName"); // localfile
			if (selected == null)
			{
				return null;
			}

			// A non-string item gives a null file name, which is passed to FileUtil.FileExists
			// unchanged.
			var file = selected as string;
            // When FileExists returns 0 the method throws, so a stale path aborts Execute instead
            // of falling back to the other sources.
            if (FileUtil.FileExists(file) == 0)
			{
				throw new InvalidOperationException(string.Format("local file {0} does not exist", file));
			}

			return WDocumentManager.GetWObjectFromPath(file);
		}

		/// <summary>
		///     try to get selected document object from "iwMain.SelectedWObject"
		/// </summary>
		/// <returns> </returns>
		private IWDocument GetSelectedDocumentByWObject()
		{
			// The item is returned only when it is already an IWDocument; other shapes are left to
			// GetSelectedDocumentByObjectID.
			object selected = ContextItems.ObjectByName("weldaVo.SelectedWObject");
			if(selected != null)
			{
				return selected as IWDocument;
			}
			return null;
		}
		#endregion

		/// <summary>
		///     detect document profile modification
		/// </summary>
		/// <param name="wdocLocal"> local document </param>
		/// <param name="wdocServer"> server document </param>
		/// <param name="localModified"> local document modified distinct to server </param>
		/// <param name="serverModified"> server document modified distinct to local </param>
		private void DetectModifiedDocument(IWDocument wdocLocal, IWDocument wdocServer,
											out bool localModified, out bool serverModified)
		{
			// serverModified is true when MiscUtility.IsSameTime returns non-zero for the two edit
			// dates. localModified comes from WPortableManager using the command's Options. Both
			// outputs are assigned on every call, and neither argument is null-checked.
			serverModified = MiscUtility.IsSameTime(wdocLocal.EditDate, wdocServer.EditDate) != 0;
			localModified = WPortableManager.IsDocumentModified(wdocLocal, Options);
		}
		#endregion
	}
}
