/*
 * Answers questions about documents kept in the offline (portable) work area. HasUnloadedDocument
 * scans the document root for recently written files, newest first, and reports whether any of
 * them is a new, checked-out or modified document whose file is not in use.
 * GetPortableDocumentType classifies a document by its virtual ID or, for the offline database, by
 * its ID, and IsPortableDocument and the IsPortableWorkspace overloads rest on the same fixed
 * "offline!" ID forms. FindFirstOfflineNewVersion locates an on-disk file whose name carries the
 * document number with version 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using IMAU = weldaVo.Utilities;
using System.Runtime.InteropServices;

namespace Com.weldaVo.iwCommandUtilities
{
    [ComVisible(true)]
    [Guid("8D21B271-1811-43E9-863C-C8E52CB5FEF4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Com.weldaVo.iwCommandUtilities.WPortableManager")]
    public class WPortableManager
    {
        private const int MAX_FULLNAME = 218;
        private const int MAX_WORK_PATH = 190;

        public enum PortableDocumentType
        {
            Unknown,
            OnlineDocument,
            OfflineNewDocument,
            OfflineNewVersion,
        };

        /// <summary>
        /// Sorts keys in descending order by comparing y to x, and never reports equality, so
        /// SortedList accepts several files with the same LastWriteTime instead of throwing on a
        /// duplicate key; equal times just sit next to each other.
        /// </summary>
        internal class DuplicatedKeyComparer<Tkey>
                     :
                      IComparer<Tkey> where Tkey : IComparable
        {
            public int Compare(Tkey x, Tkey y)
            {
                int result = y.CompareTo(x);

                if (result == 0)
                    return 1;   // assume the duplicated key item to be large
                else
                    return result;
            }
        }

        /// <summary>
        /// A null filters array is passed on as null, which the recursive scan treats as accepting
        /// every extension. excludedFiles must not be null.
        /// </summary>
        public static bool HasUnloadedDocument(IWOptions wOptions, string[] filters, string[] excludedFiles)
        {
            IMAU.Log.TraceEnter();
            string documentRoot = SysWorkFolder.DocumentRoot;
            // Filters are extensions without the leading dot, e.g. "docx", matched ignoring case
            // by RecursiveGetRecentFiles.
            List<string> iWfilters = filters != null ? new List<string>() : null;
            if (filters != null)
            {
                iWfilters.AddRange(filters);
            }
            bool result = HasUnloadedDocument(wOptions, new DirectoryInfo(documentRoot), iWfilters, excludedFiles);
            IMAU.Log.TraceExit(result.ToString());
            return result;
        }

        protected static bool HasUnloadedDocument(IWOptions wOptions, DirectoryInfo folder, List<string> filters, string[] excludedFiles)
        {
            // get all matching file under the document folder
            SortedList<DateTime, string> sortedList = new SortedList<DateTime, string>(new DuplicatedKeyComparer<DateTime>());
            // Collects files written in the last 30 days; a missing folder leaves the list empty,
            // and the check below then returns false.
            RecursiveGetRecentFiles(folder, sortedList, 30, filters);
            if (!folder.Exists)
            {
                return false;
            }
            // sorted file with LastModified time descending
            int iLimit = 50; // only check latest 50 documents
            foreach (string filePath in sortedList.Values)
            {
                // Exclusions are compared against the full path, ignoring case.
                if (!excludedFiles.Contains(filePath, StringComparer.OrdinalIgnoreCase))
                {
                    var doc = WDocProfileManager.GetWDocumentFromPath(filePath);
                    if (doc != null)
                    {
                        // get offline modified/new document
                        if (doc.IsVirtual || doc.IsCheckedOut || IsDocumentModified(doc, wOptions))
                        {
                            if (!IMAU.FileUtil.IsInUse(doc.FilePath))
                            {
                                IMAU.Log.Debug(string.Format("found unloaded offline document {0}", doc.FilePath));
                                return true; // we got one
                            }
                        }
                        if (--iLimit == 0)
                        {
                            break; // no success with last 50 files -> barf
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the tree depth first, adding a directory's files before visiting its
        /// subdirectories; the final order in result comes from the comparer, not from the walk.
        /// </summary>
        protected static void RecursiveGetRecentFiles(
           DirectoryInfo parent,
           SortedList<DateTime, string> result,
           long lNumberOfDays,
           List<string> includeFilter)
        {
            if (!parent.Exists)
            {
                return;
            }

            DateTime now = DateTime.Now;
            FileInfo[] fileInfos = parent.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                // skip hidden file or system file
                if ((fileInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden &&
                    (fileInfo.Attributes & FileAttributes.System) != FileAttributes.System &&
                    (fileInfo.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly &&
                    string.Compare(fileInfo.Name, "desktop.ini", true) != 0 &&
                    string.Compare(fileInfo.Extension, ".tmp", true) != 0 &&
                    fileInfo.Extension != ".prf" &&
                    fileInfo.Extension != ".mhc" &&
                    fileInfo.Extension != ".ctx" &&
                    !fileInfo.Name.StartsWith("~$"))
                {
                    // if filter defined, only match filter file types.
                    if (includeFilter == null || includeFilter.Contains(fileInfo.Extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase))
                    {
                        // only record files change with n days
                        if (lNumberOfDays > 0)
                        {
                            // TimeSpan.Days counts whole days, so with lNumberOfDays 30 a file
                            // written 30 days and 20 hours ago is kept and one written 31 days ago
                            // is skipped; zero or less disables the age check.
                            if ((now - fileInfo.LastWriteTime).Days > lNumberOfDays)
                            {
                                continue;
                            }
                        }
                        // Key is the write time, value the full path.
                        result.Add(fileInfo.LastWriteTime, fileInfo.FullName);
                    }
                }
            }
            var dirs = parent.GetDirectories();
            foreach (var dir in dirs)
            {
                RecursiveGetRecentFiles(dir, result, lNumberOfDays, includeFilter);
            }
            return;
        }

        public static bool IsDocumentModified(IWDocument wDoc, IWOptions wOptions)
        {
            return WDocumentManager.IsWorkSiteFileModified(wDoc, wOptions, false);
        }


        public static PortableDocumentType GetPortableDocumentType(IWDocument wDoc)
        {
            if (wDoc == null)
            {
                return PortableDocumentType.Unknown;
            }
            string sVId = string.Empty;
            // A virtual document is checked by its VirtualID even if its Database is also offline.
            if (wDoc.IsVirtual) // new document
            {
                sVId = wDoc.VirtualID;
            }
            else if (wDoc.Database == "offline") // new version
            {
                sVId = wDoc.ID;
            }
            else
            {
                return PortableDocumentType.OnlineDocument;
            }

            if (!string.IsNullOrEmpty(sVId))
            {
                // check offline!0.0
                if (string.Compare(sVId, "offline!0.0", true) == 0)
                {
                    return PortableDocumentType.OfflineNewDocument;
                }
                // The template becomes ^offline!\d+\.0$, so offline!17.0 matches while
                // offline!17.1 does not; IgnoreCase also accepts OFFLINE!17.0.
                string reg = $@"^{"offline!#.0".Replace("#", "\\d+").Replace(".", "\\.")}$";
                if (Regex.IsMatch(sVId, reg, RegexOptions.IgnoreCase))
                {
                    return PortableDocumentType.OfflineNewVersion;
                }
            }
            // A virtual or offline ID that is empty or fits neither form is Unknown, not
            // OnlineDocument.
            return PortableDocumentType.Unknown;
        }

        public static bool IsPortableWorkspace(IWWorkspace workspace)
        {
            if(workspace == null)
            {
                return false;
            }
            // string.Compare orders null before any string, so a null ID yields false rather than
            // an exception.
            if (string.Compare(workspace.ID, "offline!0", true) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsPortableWorkspace(string wID)
        {
            // A null wID compares unequal here, so it is reported as not portable.
            if (string.Compare(wID, "offline!0", true) != 0)
            {
                return false;
            }
            return true;
        }

        public static bool IsPortableDocument(IWDocument wDoc)
        {
            var type = WPortableManager.GetPortableDocumentType(wDoc);
            if (type == WPortableManager.PortableDocumentType.OfflineNewDocument ||
                type == WPortableManager.PortableDocumentType.OfflineNewVersion)
            {
                return true;
            }
            return false;
        }

        public static string FindFirstOfflineNewVersion(IWDocument wDoc, IWOptions wOptions)
        {
            // For DocNum 42 the pattern is *(42.0).*, searched in every subfolder of the document
            // root; the first non-temporary file in the order Directory.GetFiles returns is the
            // result.
            string filter = $"*({wDoc.DocNum}.0).*";
            string[] files = Directory.GetFiles(SysWorkFolder.DocumentRoot, filter, SearchOption.AllDirectories);
            if (files == null || files.Length == 0)
            {
                return String.Empty;
            }
            foreach (var file in files)
            {
                if (!IMAU.FileUtil.IsTempFile(file))
                {
                    return file;
                }
            }
            return String.Empty;
        }
    }
}
