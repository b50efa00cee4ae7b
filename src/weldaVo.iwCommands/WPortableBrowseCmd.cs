/*
 * Browses recent local documents and workspaces under the portable document root, without querying
 * a server. GetRecentFiles walks the root recursively and keys each accepted file by its later
 * timestamp. It then turns each path into a document profile, skipping versions older than one
 * already added for the same document number, and stops at NumberOfItems. GetRecentWorkspaces
 * lists top-level subfolders by last access time and turns them into workspace objects. Both
 * publish the results as "weldaVo.SelectedWObjects" and mark the command successful. GetDocInfo
 * does nothing, and CanConnect only picks the preferred server.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    public class WPortableBrowseCmd : WRequestOnlineObjectsCmd
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public WPortableBrowseCmd()
            : base()
        {
            Name = "weldaVo.iwCommands.WPortableBrowseCmd";
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();

            // Any non-zero result from the base command is passed through unchanged.
            long lret = base.Execute();
            if(lret != 0)
            {
                Log.TraceExit();
                return lret;
            }

            Log.TraceExit();
            return 0;
        }

        #region Protected Methods

        protected override void GetRecentFiles()
        {
            Log.TraceEnter();
           
            //key: DateTime, value: Document path based on file last writeTime. Within a given foldemr, SortedList sorts each document from latest to oldest
            SortedList<DateTime, string> folderList = new SortedList<DateTime, string>(new WPortableManager.DuplicatedKeyComparer<DateTime>());
            // The comparer lets files with the same timestamp coexist as separate entries, which a
            // plain SortedList key would not allow.
            string folder = SysWorkFolder.DocumentRoot;

            RecursiveGetRecentFiles(new DirectoryInfo(folder), folderList, NumberOfDays, _listBrowseFilterTypes);

            // Maps document number to the highest version added so far; virtual documents are
            // never recorded.
            Dictionary<long, long> previousAddedDocIdList = new Dictionary<long, long>();

            foreach (string path in folderList.Values)
            {
                IWDocument oDoc = WDocProfileManager.GetWDocumentFromPath(path);
                if (null != oDoc)
                {
                    // Virtual and checked-out documents are always added; others only if their
                    // number is new or this version is at least the recorded one. Example: doc 42
                    // v3 added, then v2 is skipped (3 <= 2 is false), while another copy of v3 is
                    // added.
                    if ((oDoc.IsVirtual || oDoc.IsCheckedOut || !previousAddedDocIdList.ContainsKey(oDoc.DocNum)) ||
                        previousAddedDocIdList[oDoc.DocNum] <= oDoc.VersionNumber)
                    {
                        AddItem2ReturnCollection(oDoc);
                        if(!oDoc.IsVirtual)
                        {
                            if (!previousAddedDocIdList.ContainsKey(oDoc.DocNum) || previousAddedDocIdList[oDoc.DocNum] < oDoc.VersionNumber)
                            {
                                previousAddedDocIdList[oDoc.DocNum] = oDoc.VersionNumber;
                            }
                        }
                        // A NumberOfItems of zero or less means no limit.
                        if(NumberOfItems > 0 && ReturnedObjects.Count == NumberOfItems)
                        {
                            break;          //stop adding more documents at once
                        }
                    }
                }
            }

            ContextItems?.Add("weldaVo.SelectedWObjects", ReturnedObjects);
            CommandExecuteStatus = IWCommandExecuteStatus.iwSuccessful;

            Log.TraceExit();
        }

        protected void RecursiveGetRecentFiles(DirectoryInfo parent, SortedList<DateTime, string> result, long lNumberOfDays, List<string> includeFilter)
        {
            // A null or missing folder, or no result list, ends this branch silently.
            if (parent == null || !parent.Exists || null == result)
            {
                return;
            }

            // Taken anew for each folder visited, so the age check uses the time that folder is
            // scanned.
            DateTime currentTime = DateTime.Now;

            try
            {
                foreach (FileInfo file in parent.GetFiles())
                {
                    if (FileUtil.ShouldHandleLocalFile(file, false, includeFilter, lNumberOfDays, currentTime))
                    {
                        // The key is the later of creation and write time. Example: a file written
                        // at 9:00 and copied in at 10:00 has creation 10:00 > write 9:00, so 10:00
                        // is used.
                        if (DateTime.Compare(file.CreationTime, file.LastWriteTime) <= 0) //moved file keeps creation time but update write time
                        {
                            result.Add(file.LastWriteTime, file.FullName);
                        }
                        else
                        {
                            result.Add(file.CreationTime, file.FullName);
                        }
                    }
                }
            }
            catch (Exception ef)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ef, "GetFiles from local directory");
            }

            try
            {
                foreach (DirectoryInfo subfolder in parent.GetDirectories())
                {
                    // Folders with the System attribute are skipped, along with their whole
                    // subtree.
                    if ((subfolder.Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        RecursiveGetRecentFiles(subfolder, result, lNumberOfDays, includeFilter);
                    }
                }
            }
            catch (Exception ed)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ed, "GetFiles from local directory");
            }
        }

        protected override void GetRecentWorkspaces()
        {
            /* list the workspace object based on last modified date */
            ArrayList folderList = new ArrayList();

            string workspace = SysWorkFolder.DocumentRoot;

            try
            {
                // Creates the default workspace before listing; any failure is ignored and listing
                // continues.
                Utilities.CreatePortableSaveDefaultWorkspace();                
            }
            catch { }

            DirectoryInfo parent = new DirectoryInfo(workspace);

            if (parent.Exists)
            {
                // Only direct subfolders of the root are considered, most recently accessed first
                // by UTC access time.
                foreach (DirectoryInfo subfolder in parent.GetDirectories().OrderByDescending(d => Directory.GetLastAccessTimeUtc(d.FullName)))
                {
                    //exclude system folder (like "$RECYCLE.BIN", "System Volume Information", ".indexing")
                    if ((subfolder.Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        folderList.Add(subfolder.FullName);
                    }
                }
            }


            foreach (object oPath in folderList)
            {
                IWObject wo = WWorkspaceProfileManager.GetWWorkspaceFromPath((string)oPath);
                if (null != wo)
                {
                    // This workspace ID is skipped only while a connected server with a successful
                    // login is present.
                    if (wo.ID == "offline!0" && null != _server && _server.IsConnected == IWEnumConnectionMode.iwLoginSucceeded)
                    {
                        continue;
                    }

                    AddItem2ReturnCollection(wo);
                    // Unlike the file list there is no positive check; with NumberOfItems 0, the
                    // count is at least 1 after the first add, so it never matches and no limit
                    // applies.
                    if ((long)ReturnedObjects.Count == (long)NumberOfItems)
                    {
                        break;          //stop adding more worksapces at once
                    }
                }
            }
 
            ContextItems?.Add("weldaVo.SelectedWObjects", ReturnedObjects);
            CommandExecuteStatus = IWCommandExecuteStatus.iwSuccessful;
        }

        protected override void GetDocInfo()
        {
            // No per-document information is fetched in portable mode.
            return;
        }

        protected override long CanConnect()
        {
           // Takes the preferred server only when none is set yet, makes no login attempt and
           // always reports 0.
           if(null == _server)
           {
                _server = WServerMgr.Instance.PreferredServer;
           }

            return 0;
        }        
        #endregion
    }
};
