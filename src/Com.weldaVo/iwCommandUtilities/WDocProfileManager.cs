/*
 * Stores document profiles as JSON in named streams attached to local files, and turns server JSON
 * into document, workspace, folder and shortcut objects. Writing runs from WriteDocumentProfile to
 * GetSealizedProfileFromDoc, which builds the full profile and then a comment-only text, and on to
 * WADSManager. Reading runs from GetWDocumentFromPath to ReadWDocumentProfile (backup copy first,
 * then the primary stream), then GetWDocumentFromJson and CreateDocumentObjectFromJToken, and
 * finally ReadWDocumentComments. One static lock object is shared by the stream read and write
 * paths, and the nested calls rely on a C# lock being re-entrant for the thread that holds it.
 * Other static helpers build http, image and iwl links, split ids of the form
 * database!number.version, and produce the starting-profile JSON for new documents and new
 * versions.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// manages document profiles
    /// </summary>
    [Guid("69EF0285-0B91-4800-B15D-57826464095E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Com.weldaVo.iwCommandUtilities.WDocProfileManager")]
    [ComVisible(true)]
    public class WDocProfileManager
    {
        #region static variables

        /// <summary>
        /// Name of the stream holding the full profile JSON: {"doc_profile": …} plus trustees,
        /// additionalProperties and warnings at the root. BackupDocumentProfile,
        /// RestoreDocumentProfile and RemoveDocumentProfile also work on it.
        /// </summary>
        const string ADS_NAME = "weldavo.prf";
        /// <summary>
        /// Name of the stream holding only {"comment": …}. It is written and read separately from
        /// the main profile, so a file can have a profile with an empty or absent comment stream.
        /// </summary>
        const string ADS_COMMENT_NAME = "weldavo.mhc";
        /// <summary>
        /// Name of the stream holding the interop context text from WriteDocumentInteropContext.
        /// RemoveDocumentProfile and RemoveRequestProfileCtx delete it, and RestoreDocumentProfile
        /// does not touch it.
        /// </summary>
        const string ADS_CONTEXT_NAME = "weldavo.ctx";

        /// <summary>
        /// One lock for the profile write and read paths. It is re-entrant on the same thread,
        /// which matters because WriteDocumentProfile calls GetWDocumentFromPath while holding it,
        /// and GetWDocumentFromPath then calls ReadWDocumentProfile and ReadWDocumentComments,
        /// which lock it again. The backup, restore, remove and context methods do not take it
        /// themselves.
        /// </summary>
        static readonly object _lock = new object();

        /// <summary>
        /// {0} is the server Url with trailing slashes trimmed and {1} is the document ID inserted
        /// as is. A Url ending in "/" and ID "DB!12.3" give "&lt;url&gt;/work/link/d/DB!12.3", with
        /// no escaping applied.
        /// </summary>
        const string HTTP_LINK_FORMAT = "{0}/work/link/d/{1}";

        /// <summary>
        /// Maps a lower-case extension without its dot to the icon name used in FILETYE_IMAGE_LINK,
        /// and many extensions share one icon: "docx", "dotm" and "word" all give "doc". Lookup is
        /// an exact key match, so "tar.gz" is found only when DocExtension is exactly that string.
        /// An extension taken from a path such as "x.tar.gz" is "gz", which gives "compressed"
        /// through its own entry.
        /// </summary>
        static Dictionary<string, string> ImageMaps = new Dictionary<string, string>
        {
            { "3g2", "video" },
            { "3pg", "video" },
            { "7z", "compressed" },
            { "ai", "ai" },
            { "aiff", "audio" },
            { "ansi", "ansi" },
            { "asf", "video" },
            { "au", "audio" },
            { "avi", "video" },
            { "bmp", "bmp" },
            { "css", "css" },
            { "csv", "spreadsheet" },
            { "doc", "doc" },
            { "docb", "doc" },
            { "docm", "doc" },
            { "docx", "doc" },
            { "dot", "doc" },
            { "dotm", "doc" },
            { "dotx", "doc" },
            { "dxl", "email" },
            { "eml", "email" },
            { "flac", "audio" },
            { "flv", "video" },
            { "gif", "gif" },
            { "gz", "compressed" },
            { "html", "html" },
            { "jpeg", "jpeg" },
            { "jpg", "jpeg" },
            { "key", "key" },
            { "ldoc", "latest-doc" },
            { "leml", "latest-email" },
            { "lwsp", "latest-workspace" },
            { "m2v", "video" },
            { "m4a", "audio" },
            { "mkv", "video" },
            { "mov", "mov" },
            { "mp2", "video" },
            { "mp3", "mp3" },
            { "m4p", "video" },
            { "m4v", "video" },
            { "mp4", "video" },
            { "mpeg", "video" },
            { "mpg", "video" },
            { "mpp", "mpp" },
            { "mpt", "mpp" },
            { "msg", "email" },
            { "num", "num" },
            { "oga", "audio" },
            { "ogv", "video" },
            { "one", "onenote" },
            { "page", "page" },
            { "pdf", "pdf" },
            { "png", "png" },
            { "pot", "presentation" },
            { "potm", "presentation" },
            { "potx", "presentation" },
            { "ppam", "presentation" },
            { "pps", "presentation" },
            { "ppsm", "presentation" },
            { "ppsx", "presentation" },
            { "ppt", "presentation" },
            { "pptm", "presentation" },
            { "pptx", "presentation" },
            { "shw", "presentation" },
            { "psd", "psd" },
            { "qt", "video" },
            { "qpw", "spreadsheet" },
            { "rar", "rar" },
            { "rm", "video" },
            { "rtf", "rtf" },
            { "sldm", "text" },
            { "sldx", "text" },
            { "tar", "compressed" },
            { "tar.gz", "compressed" },
            { "text", "textdoc" },
            { "txt", "txt" },
            { "tif", "tif" },
            { "tiff", "image" },
            { "vdx", "visio" },
            { "vdw", "visio" },
            { "vsd", "visio" },
            { "vsdm", "visio" },
            { "vsdx", "visio" },
            { "vss", "visio" },
            { "vssm", "visio" },
            { "vssx", "visio" },
            { "vst", "visio" },
            { "vstm", "visio" },
            { "vstx", "visio" },
            { "vsw", "visio" },
            { "vsx", "visio" },
            { "vtx", "visio" },
            { "wav", "audio" },
            { "webm", "video" },
            { "wma", "audio" },
            { "wmv", "video" },
            { "word", "doc" },
            { "wpd", "wpd" },
            { "xlm", "spreadsheet" },
            { "xls", "spreadsheet" },
            { "xlsb", "spreadsheet" },
            { "xlsm", "spreadsheet" },
            { "xlsx", "spreadsheet" },
            { "xlt", "spreadsheet" },
            { "xltm", "spreadsheet" },
            { "xltx", "spreadsheet" },
            { "zip", "zip" },
            { "nrl", "nrl" },
            { "url", "html" }
        };

        /// <summary>
        /// {0} is the trimmed server Url and {1} is the icon name from ImageMaps, so icon "pdf"
        /// yields "&lt;url&gt;/img/png/filetype-pdf.png".
        /// </summary>
        const string FILETYE_IMAGE_LINK = "{0}/img/png/filetype-{1}.png";

        /// <summary>
        /// wstype strings shared by the JSON readers and writers. Some Create…FromJToken filters
        /// compare them ignoring case and others compare ordinally, and
        /// CreateFolderObjectFromJToken picks its WSType with ordinal ==, so the exact spelling of
        /// these constants matters on both sides.
        /// </summary>
        const string TYPE_FOLDER = "folder";
        const string TYPE_FOLDER_SHORTCUT = "folder_shortcut";
        const string TYPE_DOCUMENT_SEARCH_FOLDER = "documentSearchFolder";
        const string TYPE_WORKSPACE = "workspace";
        const string TYPE_WORKSPACE_SHORTCUT = "workspace_shortcut";
        const string TYPE_DOCUMENT_SHORTCUT = "document_shortcut";
        const string TYPE_DOCUMENT = "document";
        const string TYPE_EMAIL = "email";

        #endregion

        #region constructors
        /// <summary>
        /// protected constructor
        /// </summary>
        protected WDocProfileManager()
        {
        }

        #endregion

        #region static methods

        /// <summary>
        /// Write document's profile into alternate streams
        /// Will handle alias properly: write the root document's profile instead
        /// </summary>
        /// <param name="wDoc"></param>
        /// <param name="filePath"></param>
        public static void WriteDocumentProfile(IWDocument wDoc, string filePath = null)
        {
            Log.TraceEnter();
            // A null document is ignored with no log line and no trace exit.
            if (wDoc == null)
            {
                return;
            }
            // An omitted or empty path falls back to the document's own FilePath, so callers may
            // pass null when the document already holds its location.
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = wDoc.FilePath;
            }
            // FileUtil.FileExists returns an int, and only the value 1 lets the write go on. Any
            // other result is logged at debug level and nothing is written.
            if (String.IsNullOrEmpty(filePath) || FileUtil.FileExists(filePath) != 1)
            {
                Log.Debug(string.Format("{0} does not exist.", filePath));
                return;
            }
            // The whole sequence runs inside the shared lock: clear the attribute, serialize,
            // write both streams, restore the attribute. Another thread in this process using
            // GetWDocumentFromPath or ReadWDocumentProfile therefore waits until both streams have
            // been written.
            lock (_lock)
            {
                try
                {
                    // The read-only flag is checked first so the file can be written and the flag
                    // put back at the end. FileAttributes.Normal replaces the whole attribute set,
                    // and only ReadOnly is set again afterwards.
                    bool readOnly = FileUtil.IsReadOnly(filePath);
                    if (readOnly)
                    {
                        File.SetAttributes(filePath, FileAttributes.Normal);// reset the ReadOnly flag.
                    }

                    IWDocument wDocRoot = null;
                    // content_type "5" without a link is handled as an alias, and the profile
                    // already in this file's streams is read as the root. GetWDocumentFromPath is
                    // called with ignoreCopy true, so a root is found only when
                    // WDocumentManager.IsDocumentInRecent lists the file. Otherwise wDocRoot stays
                    // null and nothing is inherited.
                    if (wDoc.content_type == "5" && !wDoc.HasweldaVoLink)// alias
                    {
                        wDocRoot = GetWDocumentFromPath(filePath);
                        if (wDocRoot != null)
                        {
                            wDoc.InheritiMangeLink(wDocRoot);// inherit the link
                        }
                    }

                    // The root's hash is used only when the alias branch found a root. Otherwise
                    // an empty Hash is filled later by GetSealizedProfileFromDoc from the file
                    // checksum.
                    if (string.IsNullOrEmpty(wDoc.Hash) && wDocRoot != null)
                    {
                        wDoc.Hash = wDocRoot.Hash;
                    }

                    // The same object is serialized twice. false gives the full profile JSON; true
                    // gives {"comment": …}, or an empty string when the comment attribute is null
                    // or empty, and that empty string is still handed to WriteAlternateStream for
                    // the comment stream.
                    string profile = GetSealizedProfileFromDoc(wDoc, false);
                    WADSManager.WriteAlternateStream(filePath, ADS_NAME, profile, true);
                    //write comment into ads
                    string commentProfile = GetSealizedProfileFromDoc(wDoc, true);
                    if (String.IsNullOrEmpty(filePath))
                    {
                        filePath = wDoc.FilePath;
                    }
                    WADSManager.WriteAlternateStream(filePath, ADS_COMMENT_NAME, commentProfile, true);
                    //refresh the cache
                    UpdateWDocCache(filePath.ToLowerInvariant(), wDoc);

                    // The flag is restored only after both streams were written. On an exception,
                    // control goes straight to the catch, which only logs.
                    if (readOnly)
                    {
                        File.SetAttributes(filePath, FileAttributes.ReadOnly);// reset the ReadOnly flag.
                    }

                    Log.TraceExit();
                }
                catch (Exception ex)
                {
                    // Failures are logged at Info level and swallowed, and the caller gets no
                    // result or exception. Success can only be checked by reading the streams
                    // back.
                    Log.Info("WriteDocumentProfile: " + filePath, ex);
                }
            }
        }


        /// <summary>
        /// user by GetWDocumnet/ExecWDocument in wscommand
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static IWDocument GetWDocumentFromPath(string fileName)
        {
            // Always applies the Recent-folder filter (ignoreCopy true), so a file not listed in
            // Recent reads as null even if its streams hold a profile.
            return GetWDocumentFromPath(fileName, true);
        }
        /// <summary>
        /// Get a wDoc object, based on its filePath
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="ignoreCopy">ignore copy</param>
        /// <returns></returns>
        public static IWDocument GetWDocumentFromPath(string fileName, bool ignoreCopy)
        {
            // Null or empty names return null before any tracing or locking.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // A file that FileExists does not report as 1 also returns null before the lock is
            // taken.
            if (FileUtil.FileExists(fileName) != 1)
            {
                return null;
            }
            Log.TraceEnter();

            // With ignoreCopy set, a file that WDocumentManager.IsDocumentInRecent does not find
            // is skipped, and its streams are never read here.
            if (ignoreCopy && !(WDocumentManager.IsDocumentInRecent(null, fileName)))
            {
                Log.TraceExit(fileName + " does not exist in Recent folder.");
                return null;// ignore the copy opened
            }

            IWDocument wDoc = null;
            lock (_lock)
            {
                try
                {
                    StringBuilder profile;
                    // ReadWDocumentProfile tries the backup copy first and falls back to the
                    // primary stream. The raw text it hands back is not used further here.
                    wDoc = ReadWDocumentProfile(fileName, out profile);
                    if (wDoc != null)
                    {
                        // FilePath is forced to the path the profile was actually read from; an
                        // empty value, or one that differs ignoring case, is replaced. A profile
                        // stored as "C:\A\x.docx" and read from "c:\a\x.docx" keeps its stored
                        // text, while the same profile read from "D:\x.docx" gets "D:\x.docx".
                        if (string.IsNullOrEmpty(wDoc.FilePath))
                        {
                            wDoc.FilePath = fileName;
                        }

                        if (string.Compare(wDoc.FilePath, fileName, true) != 0)
                        {
                            wDoc.FilePath = fileName;
                        }

                        StringBuilder commentProfile;
                        // The comment lives in its own stream, so it is attached after the main
                        // profile. A failure there leaves the document without a comment, but the
                        // document is still returned.
                        ReadWDocumentComments(wDoc, fileName, out commentProfile);
                    }
                }
                catch (Exception ex)
                {
                    // An exception after the document was created still returns that partly filled
                    // object, because wDoc is returned below rather than reset.
                    Log.PublishException(ExceptionType.ExceptionTypeComCatch, ex, string.Format("GetWDocumentFromPath: {0}", fileName));
                }
                Log.TraceExit();
                return wDoc;
            }
        }
        /// <summary>
        /// Read wDoc's profile from ads
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>WeldaVo document profile</returns>
        public static IWDocument ReadWDocumentProfile(string fileName, out StringBuilder profile)
        {
            lock (_lock)
            {
                // Both outputs start as null, so a caller sees null text and a null document when
                // neither stream has content.
                profile = null;
                IWDocument wDoc = null;
                try
                {
                    // Read profile from ads (prf)
                    profile = WADSManager.ReadBackupProfile(fileName, ADS_NAME);
                    if (profile != null && profile.Length > 0)
                    {
                        wDoc = GetWDocumentFromJson(profile.ToString(), fileName);
                    }
                    if (wDoc == null || string.IsNullOrEmpty(wDoc.ID))
                    { // retry
                        // On retry, profile is replaced by the primary stream's text, which may be
                        // null. In that case a document already parsed from the backup stays as
                        // the result.
                        profile = WADSManager.ReadAlternateStream(fileName, ADS_NAME);
                    }

                    // When the backup already gave a document with an ID, profile still holds the
                    // backup text. It is parsed a second time here, and that second object is the
                    // one returned.
                    if (profile != null && profile.Length > 0)
                    {
                        wDoc = GetWDocumentFromJson(profile.ToString(), fileName);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions that escape GetWDocumentFromJson end up here, such as an unknown
                    // "access" name. The method then returns whatever wDoc held, and the out text
                    // as last read.
                    Log.Info(ex.Message + "ReadWDocumentProfile: " + fileName, ex);
                }
                return wDoc;
            }
        }

        /// <summary>
        /// Read wDoc's comments from ads
        /// </summary>
        /// <param name="wDoc"></param>
        /// <param name="fileName">file name</param>
        private static void ReadWDocumentComments(IWDocument wDoc, string fileName, out StringBuilder commentProfile)
        {
            // The out value is cleared before the null check, so callers get null on every early
            // exit.
            commentProfile = null;
            if (wDoc == null) return;

            lock (_lock)
            {
                try
                {
                    // Read Comment from ads (mhc)
                    bool commentReadSuccess = false;
                    // Backup copy first. Any JSON object counts as success even without a
                    // "comment" key; SelectToken then gives null and the primary stream is not
                    // consulted.
                    commentProfile = WADSManager.ReadBackupProfile(fileName, ADS_COMMENT_NAME);
                    if (commentProfile != null && commentProfile.Length > 0)
                    {
                        try
                        {
                            JObject o = JObject.Parse(commentProfile.ToString());
                            // JObject.Parse throws on text that is not a JSON object instead of
                            // returning null. The empty catch below turns that into a silent
                            // fall-through to the primary stream.
                            if (o != null) // Proper JSON
                            {
                                wDoc.SetAttributeByID(WSProfileAttributeID.imProfileComment, o.SelectToken("comment"));
                                commentReadSuccess = true;
                            }
                        }
                        catch { }
                    }

                    // The primary stream is read only when the backup was missing, empty or not a
                    // valid JSON object. A parse failure here is published instead of being
                    // swallowed.
                    if (!commentReadSuccess) // retry
                    {
                        commentProfile = WADSManager.ReadAlternateStream(fileName, ADS_COMMENT_NAME);
                        if (commentProfile != null && commentProfile.Length > 0)
                        {
                            try
                            {
                                JObject o = JObject.Parse(commentProfile.ToString());
                                if (o != null) // Proper JSON 
                                {
                                    wDoc.SetAttributeByID(WSProfileAttributeID.imProfileComment, o.SelectToken("comment"));
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Log.PublishException(ExceptionType.ExceptionTypeComCatch, ex, "get " + fileName + "'s weldavo.mhc");
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.Info("ReadWDocumentComments: " + fileName, ex);
                }
            }
        }

        private static void UpdateWDocCache(string strFileNameLower, IWDocument wDoc)
        {
            // don't need to do anything
        }

        /// <summary>
        /// Serialize json from a given document profile object
        /// NOTES: All work must either get wDoc object from Context or via GetWDocumentFromPath
        /// Do NOT Create Wdocument object from Get Document profile. 
        /// there is a special usage for process job. But don't do that.
        /// </summary>
        /// <param name="jsonProfile">json profile</param>
        /// <param name="fileName">file name</param>
        /// <returns>Document properties structure</returns>
        public static IWDocument GetWDocumentFromJson(string jsonProfile, string fileName = null)
        {
            // Null or empty input returns null before any tracing.
            if (string.IsNullOrEmpty(jsonProfile)) return null;

            Log.TraceEnter();

            IWDocument wDoc = null;

            JObject jprofileObject = null;
            try
            {
                // Text that is not a JSON object is logged as a warning with the whole input, and
                // the method returns null.
                jprofileObject = JObject.Parse(jsonProfile);
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("Not valid json file: {0}, {1}", jsonProfile, ex.Message));
            }
            if (jprofileObject != null)
            {
                // The profile body is looked up under "profile", then "doc_profile" (the shape
                // GetSealizedProfileFromDoc writes), then "data", and finally the root object
                // itself, so both wrapped and bare profiles parse. A "data" array is reduced to
                // its first object by CreateDocumentObjectFromJToken.
                JToken jdocobj = jprofileObject.SelectToken("profile");
                if (jdocobj == null)
                {
                    jdocobj = jprofileObject.SelectToken("doc_profile");
                }
                if (jdocobj == null)
                {
                    jdocobj = jprofileObject.SelectToken("data");
                }
                if (jdocobj == null)
                {
                    jdocobj = jprofileObject;
                }

                // An empty url means no InternalID or ServerName is derived here, and fileName
                // only serves as the fallback source of the extension. Exceptions thrown by the
                // builder are not caught in this method.
                wDoc = CreateDocumentObjectFromJToken(jdocobj, string.Empty, fileName);
                if (wDoc == null)
                {
                    Log.TraceExit();
                    return null;
                }

                // if not output data with "access" property, use trustee list if it exist.
                if (wDoc.documentSecurity == null)
                {
                    JToken jTrusteesUserObject = jprofileObject.SelectToken("user_trustees", false);
                    UpdateAcls(wDoc, ref jTrusteesUserObject);
                    JToken jTrusteesGroupObject = jprofileObject.SelectToken("group_trustees", false);
                    UpdateAcls(wDoc, ref jTrusteesGroupObject);
                }

                // Each property of "additionalProperties" is stored by name with its value as
                // text. String values come through without quotes; objects and arrays come through
                // as their indented JSON.
                jdocobj = jprofileObject.SelectToken("additionalProperties");
                if (jdocobj != null)
                {
                    IEnumerable<JToken> jprops = jdocobj.Children();
                    foreach (JToken jprop in jprops)
                    {
                        if (!jprop.HasValues)
                        {
                            continue;
                        }
                        JProperty aProp = jprop as JProperty;
                        if (aProp != null && !string.IsNullOrEmpty(aProp.Name))
                        {
                            wDoc.AdditionalProperties.AddItem(aProp.Name, aProp.Value.ToString());
                        }
                    }
                }

                // "warnings.requiredFields" is a comma list, and each entry gets "imProfile" in
                // front and its underscores removed before MiscUtility.ToEnum. For example,
                // "custom1,doc_num" becomes "imProfilecustom1" and "imProfiledocnum". Entries are
                // not trimmed, so a space after a comma stays part of the name.
                jdocobj = jprofileObject.SelectToken("warnings");
                if (jdocobj != null)
                {
                    string strRequiredFields = jdocobj.SelectToken("requiredFields")?.ToString();
                    if (!string.IsNullOrEmpty(strRequiredFields))
                    {
                        string[] requiredF = strRequiredFields.Split(new char[] { ',' });
                        if (requiredF.Length > 0)
                        {
                            List<WSProfileAttributeID> listReq = new List<WSProfileAttributeID>();
                            foreach (string proID in requiredF)
                            {
                                WSProfileAttributeID id = MiscUtility.ToEnum<WSProfileAttributeID>("imProfile" + proID.Replace("_", ""));
                                listReq.Add(id);
                            }
                            wDoc.RequiredFields = listReq.ToArray();
                        }
                    }
                }
            }
            Log.TraceExit();
            return wDoc;
        }

        /// <summary>
        /// Get a wDoc object from a given of wdoc with output_data json
        /// </summary>
        /// <param name="jsonProfile">json profile: with output_data property</param>
        /// <param name="serverName">server name</param>
        /// <returns>Document properties structure</returns>
        public static IWDocument GetWDocumentFromOutputDataJson(string jsonProfile, string serverName, out string profileData)
        {
            Log.TraceEnter();
            profileData = string.Empty;
            if (string.IsNullOrEmpty(jsonProfile)) return null;
            IWDocument wDoc = null;

            JToken jprofileObject = null;
            try
            {
                jprofileObject = JToken.Parse(jsonProfile);
                if (jprofileObject != null)
                {
                    // Looks for output_data.profile. A missing output_data gives null and so a
                    // null result. output_data without "profile" makes SelectToken throw, because
                    // errorWhenNoMatch is true, and the catch below logs that as invalid JSON.
                    JToken jdocobj = jprofileObject.SelectToken("output_data", false)?.SelectToken("profile", true);
                    // A profile that is present but not an object, for example an array, returns
                    // null here; CreateDocumentObjectFromJToken would instead have used the
                    // array's first element.
                    if (jdocobj != null && jdocobj.Type != JTokenType.Object) // if not profile object, we should look into items
                    {
                        return null;
                    }
                    // serverName is passed as the url, so InternalID comes from WServerUrlManager
                    // and ServerName from UrlUtil.GetRelativeUrl. The file path is empty and
                    // FilePath is not yet set at that point, so the extension can only come from
                    // the JSON.
                    wDoc = CreateDocumentObjectFromJToken(jdocobj, serverName, string.Empty);
                    // Same trustee fallback as GetWDocumentFromJson, but read from inside
                    // output_data.
                    if (wDoc != null && wDoc.documentSecurity == null)
                    {
                        JToken jTrusteesUserObject = jprofileObject.SelectToken("output_data", false)?.SelectToken("user_trustees", false);
                        UpdateAcls(wDoc, ref jTrusteesUserObject);
                        JToken jTrusteesGroupObject = jprofileObject.SelectToken("output_data", false)?.SelectToken("group_trustees", false);
                        UpdateAcls(wDoc, ref jTrusteesGroupObject);
                    }

                    if (wDoc != null) // Setup Related Workspace info.
                    {
                        IWWorkspace wsRelated;
                        // The related workspace is parsed from the same JSON text by
                        // WFolderManager. The cast holds because CreateDocumentObjectFromJToken
                        // always builds a WDocument.
                        WFolderManager.GetWFolderFromOutputDataJson(jsonProfile, wDoc.ServerName, out wsRelated);
                        (wDoc as WDocument).Workspace = wsRelated;
                    }
                }
            }
            catch
            {
                // Every failure in the block is reported as invalid JSON, including one from the
                // workspace lookup. A document created before the failure is still returned,
                // possibly without its workspace.
                Log.Warn(string.Format("Not valid json file: {0}", jsonProfile));
            }
            Log.TraceExit();
            return wDoc;
        }

        private static void UpdateAcls(IWDocument wDoc, ref JToken trustees)
        {
            // A null token, as when the trustees key is absent, leaves the document untouched.
            if (wDoc == null || trustees == null) return;
            // parse trustees
            if (trustees != null && trustees.Type == JTokenType.Array)
            {
                IEnumerable<JToken> jusers = trustees.Children();
                // documentSecurity is created here even when the array is empty, so it is non-null
                // after the user call. The callers check for null only once, before both calls, so
                // the group list is still read.
                if (wDoc.documentSecurity == null)
                {
                    wDoc.documentSecurity = new WACLs();
                }
                // The foreach casts each element to JObject, so a non-object element throws
                // InvalidCastException to the caller.
                foreach (JObject jaclobj in jusers)
                {
                    WACL acl = jaclobj.ToObject<WACL>();
                    if (acl == null)
                    {
                        Log.Warn(string.Format("Invalid acl: {0}", jaclobj.ToString()));
                        // A null ACL stops the loop, and the remaining entries are left unread as
                        // well.
                        return;
                    }
                    //还是检查一下吧。remove的情况不处理。
                    if (ValidateACL(acl))
                    {
                        // Entries that ValidateACL rejects are dropped, and accepted ones are
                        // appended with no check for an existing id. The documentSecurity parsing
                        // in CreateDocumentObjectFromJToken differs: it keeps only the last entry
                        // per id.
                        wDoc.documentSecurity.Add(acl);
                    }
                }
            }
        }

        /// <summary>
        /// validate ACL and update some property of ACL to make the conversion easier and right
        /// </summary>
        /// <param name="acl"></param>
        /// <returns></returns>
        private static bool ValidateACL(IWACL acl)
        {
            // An entry with no access_level is rejected.
            if (acl == null || string.IsNullOrEmpty(acl.access_level))
            {
                return false;
            }
            // "remove" in any case rejects the entry, so a removal request never becomes part of
            // the document's ACL list.
            if (string.Compare(acl.access_level, "remove", true) == 0)
            {
                return false;
            }

            // access is upgraded from access_level only when it is currently Read: "read_write"
            // sets Read_Write and "full_access" sets Full. These comparisons are case-sensitive,
            // so "Read_Write" leaves Read unchanged, and an access other than Read is not changed
            // here.
            if ((acl.access == WSAccessRights.ImAccessRead)
                && acl.access_level != "read")
            {
                if (acl.access_level == "read_write")
                {
                    acl.access = WSAccessRights.ImAccessRead_Write;
                }
                else if (acl.access_level == "full_access")
                {
                    acl.access = WSAccessRights.ImAccessFull;
                }
            }
            // Any level other than a missing one or "remove" passes, including unrecognised
            // strings.
            return true;
        }

        /// <summary>
        /// To get HTTP link (ID) profile from a wDoc
        /// </summary>
        /// <param name="wDoc">iwDocument object</param>
        /// <param name="latestVersion">latest version or not</param>
        /// <returns>HTTP link</returns>
        public static string GetHttpLinkFromWDocument(IWDocument wDoc, bool latestVersion = false)
        {
            Log.TraceEnter();

            // An empty string, not null, is returned for a null document or for a server without a
            // Url.
            string httplink = string.Empty;

            if (wDoc != null)
            {
                IWWeldaVoServer server = wDoc.Server;
                if (!string.IsNullOrEmpty(server?.Url))
                {
                    // TrimEnd removes every trailing slash, so a Url ending in "//" or in "/" both
                    // leave exactly one slash before "work".
                    httplink = string.Format(HTTP_LINK_FORMAT, server.Url.TrimEnd('/'), wDoc.ID);
                }
            }
            Log.TraceExit(string.Format("return : {0} for wDoc : {1}", httplink, (wDoc != null) ? wDoc.ID : ""));

            return httplink;
        }

        /// <summary>
        /// Generates Html Tables from a given wDoc
        /// </summary>
        /// <param name="wDoc"></param>
        /// <param name="imagelink"></param>
        /// <param name="latestVersion">if latest</param>
        /// <returns></returns>
        public static string GetTableLinksFromWDocument(IWDocument wDoc, out string imagelink, bool latestVersion)
        {
            Log.TraceEnter();
            string httplink = string.Empty;
            // Both outputs stay empty when there is no document or server Url. The image link
            // alone stays empty when the extension is missing or not in ImageMaps.
            imagelink = string.Empty;

            if (wDoc != null)
            {
                IWWeldaVoServer server = wDoc.Server;

                if (!string.IsNullOrEmpty(server?.Url))
                {
                    // Same link text as GetHttpLinkFromWDocument builds.
                    httplink = string.Format(HTTP_LINK_FORMAT, server.Url.TrimEnd('/'), wDoc.ID);

                    // The map's keys are all lower case, so the extension is looked up in lower
                    // case. A missing or unlisted extension gives no image link.
                    string tmpStr;
                    if (ImageMaps.TryGetValue((wDoc.DocExtension ?? string.Empty).ToLowerInvariant(), out tmpStr))
                        imagelink = string.Format(FILETYE_IMAGE_LINK, server.Url.TrimEnd('/'), tmpStr);
                }
            }
            Log.TraceExit(string.Format("return : {0} for wDoc : {1}", httplink, (wDoc != null) ? wDoc.ID : ""));

            return httplink;
        }

        /// <summary>
        /// As above, the link naming the given port of the server's host (0: the server's own address).
        /// </summary>
        public static string GetTableLinksFromWDocument(IWDocument wDoc, int port, out string imagelink, bool latestVersion)
        {
            // Delegates to the overload above and only rewrites the http link; the image link
            // keeps the server's own port.
            string httplink = GetTableLinksFromWDocument(wDoc, out imagelink, latestVersion);
            // Zero or negative ports and empty links pass through unchanged. Otherwise UriBuilder
            // replaces the port, turning "<scheme>://<host>/work/link/d/X" with port 8443 into
            // "<scheme>://<host>:8443/work/link/d/X". A port equal to the scheme's default is left
            // out of the printed Uri.
            return port <= 0 || string.IsNullOrEmpty(httplink) ? httplink : new UriBuilder(httplink) { Port = port }.Uri.ToString();
        }

        /// <summary>
        /// To get IWL link (ID) profile from a wDoc
        /// </summary>
        /// <param name="wDoc">iwDocument object</param>
        /// <param name="latestVersion">latest version or not</param>
        /// <returns>IWL link</returns>
        public static string GetIWLFromWDocument(IWDocument wDoc, bool latestVersion)
        {
            Log.TraceEnter();

            string iwlinfo = string.Empty;
            if (wDoc != null)
            {
                // Non-virtual documents use the stored IWL as is. With latestVersion set,
                // "&&latest=1" is appended, so a null IWL yields just "&&latest=1".
                if (!wDoc.IsVirtual)
                {
                    if (!latestVersion)
                        iwlinfo = wDoc.IWL;
                    else
                        iwlinfo = string.Format("{0}{1}", wDoc.IWL, "&&latest=1");
                }
                else if (wDoc.IsVirtual && !string.IsNullOrEmpty(wDoc.VirtualID) && !string.IsNullOrEmpty(wDoc.ID))
                {
                    // Virtual documents need both VirtualID and ID. The DMS then comes from the
                    // stored IWL, or from the server Url host when the IWL is empty or has no dms
                    // part.
                    string iwlDms = !string.IsNullOrEmpty(wDoc.IWL) ? GetDMSFromIwl(wDoc.IWL) : string.Empty;
                    if (string.IsNullOrEmpty(iwlDms))
                    {//IWL maybe null in context, we get url in this case
                        iwlDms = GetDMSFromUrl(wDoc.Server);
                    }

                    // Database, number and version default to the document's own values, and any
                    // of them found in VirtualID replace those defaults.
                    long docNum = wDoc.DocNum;
                    long versNum = wDoc.VersionNumber;
                    string iwlDb = wDoc.Database;

                    // For VirtualID "DB1!1234.5", bidx is 3 and the database is "DB1"; the dot is
                    // found at 8, giving version "5" and number Substring(4, 4) = "1234". A '!' at
                    // position 0 keeps the document's own database. With no '!' at all, bidx is -1
                    // and IndexOf('.', -1) throws ArgumentOutOfRangeException, which this method
                    // does not catch.
                    int bidx = wDoc.VirtualID.IndexOf("!");// the format of Virtual id is: Database!DocNumber.VersionNumber.
                    if (bidx > 0)
                    {
                        iwlDb = wDoc.VirtualID.Substring(0, bidx);
                    }
                    // The dot is searched from the '!' onward, so a dot inside the database name
                    // is skipped. A non-numeric number or version makes Convert.ChangeType throw
                    // FormatException.
                    int eidx = wDoc.VirtualID.IndexOf('.', bidx);
                    if (eidx > 0)
                    {
                        versNum = (long)Convert.ChangeType(wDoc.VirtualID.Substring(eidx + 1), typeof(long));
                        docNum = (long)Convert.ChangeType(wDoc.VirtualID.Substring(bidx + 1, eidx - bidx - 1), typeof(long));
                    }

                    // The link is built only when all four parts are usable: non-empty DMS and
                    // database, and positive number and version. Otherwise an empty string is
                    // returned. The DMS is upper-cased, giving for example
                    // "iwl:dms=ABC&&lib=DB1&&num=1234&&ver=5".
                    if (!string.IsNullOrEmpty(iwlDms) && !string.IsNullOrEmpty(iwlDb) && docNum > 0 && versNum > 0)
                    {
                        if (!latestVersion)
                            iwlinfo = string.Format("iwl:dms={0}&&lib={1}&&num={2}&&ver={3}", iwlDms.ToUpper(), iwlDb, docNum, versNum);
                        else
                            iwlinfo = string.Format("iwl:dms={0}&&lib={1}&&num={2}&&ver={3}&&latest=1", iwlDms.ToUpper(), iwlDb, docNum, versNum);
                    }
                }
            }

            Log.TraceExit(string.Format("return : {0}", iwlinfo));

            return iwlinfo;
        }

        /// <summary>
        /// To get IWL info for local file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>IWL link</returns>
        public static string GetIWLFromPath(string fileName)
        {
            // Goes through GetWDocumentFromPath, so the Recent-folder filter applies. A file
            // without a readable profile gives an empty string, because GetIWLFromWDocument
            // returns "" for a null document.
            return GetIWLFromWDocument(GetWDocumentFromPath(fileName), false);
        }

        /// <summary>
        /// Gets the DMS from the IWL link
        /// </summary>
        /// <param name="iwl">IWL link</param>
        /// <returns>DMS value</returns>
        public static string GetDMSFromIwl(string iwl)
        {
            Log.TraceEnter();
            string sDMS = string.Empty;
            if (!string.IsNullOrEmpty(iwl))
            {
                // The lazy group captures the shortest text between "iwl:dms=" and the next "&&",
                // so "iwl:dms=ABC&&lib=DB&&num=1&&ver=2" gives "ABC". A dms value with nothing
                // after it, as in "iwl:dms=ABC", does not match; an error is logged and "" is
                // returned. The match is case-sensitive and may start anywhere in the string.
                Match m = Regex.Match(iwl, @"iwl:dms=(.+?)\&\&");
                if (m.Success)
                {
                    sDMS = m.Groups[1].Value;
                }
                else
                {
                    Log.Error(string.Format("Unable to get DMS from {0}", iwl));
                }
            }
            Log.TraceExit(string.Format("return : {0}", sDMS));
            return sDMS;
        }

        /// <summary>
        /// Gets the DMS from url
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public static string GetDMSFromUrl(IWWeldaVoServer server)
        {
            Log.TraceEnter();
            string sDMS = string.Empty;
            if (server != null && !string.IsNullOrEmpty(server.Url))
            {
                string sTag = "://";
                // The text after "://" is kept. If "://" is absent, eidx is -1 and the substring
                // starts at index 2.
                int eidx = server.Url.IndexOf(sTag);
                sDMS = server.Url.Substring(eidx + sTag.Length);
                // The first label before a dot is taken as the DMS, so "<scheme>://abc.def/x"
                // gives "abc". With no dot, or a dot at the very start, the cut is at the first
                // '/' instead: "<scheme>://abc:8080/x" gives "abc:8080". With neither, the whole
                // remainder is returned.
                eidx = sDMS.IndexOf('.');
                if (eidx > 0)
                {
                    sDMS = sDMS.Substring(0, eidx);
                }
                else
                {
                    eidx = sDMS.IndexOf('/');
                    if (eidx > 0)
                    {
                        sDMS = sDMS.Substring(0, eidx);
                    }
                }
            }
            Log.TraceExit(string.Format("return : {0}", sDMS));
            return sDMS;
        }

        /// <summary>
        /// Get the database, numer and ver from the IWL link
        /// </summary>
        /// <param name="iwl">IWL link</param>
        /// <returns>profile id</returns>
        public static string GetIDFromIwl(string iwl)
        {
            Log.TraceEnter();
            string sDatabaseNumberVersion = string.Empty;
            if (!string.IsNullOrEmpty(iwl))
            {
                string sTag = "&&lib=";
                // The lib, num and ver values are read in that order, each search starting where
                // the previous value ended, so the parameters must appear in that order.
                // "iwl:dms=A&&lib=DB&&num=12&&ver=3" gives "DB!12.3". Any missing tag returns "".
                int sidx = iwl.IndexOf(sTag);
                if (sidx < 0)
                {
                    return sDatabaseNumberVersion;
                }
                // When lib is the last parameter, eidx is -1 and the next IndexOf(sNumTag, -1)
                // throws ArgumentOutOfRangeException. The same happens when num has no parameter
                // after it.
                int eidx = iwl.IndexOf("&&", sidx + sTag.Length);
                string sDatabase = string.Empty;

                if (eidx < 0)
                {
                    sDatabase = iwl.Substring(sidx + sTag.Length);
                }
                else
                {
                    sDatabase = iwl.Substring(sidx + sTag.Length, eidx - sidx - sTag.Length);
                }

                //DocNum and Ver
                string sDocNum = string.Empty;
                string sNumTag = "&&num=";
                // The search starts at eidx, the "&&" that ended the lib value, so "&&num=" is
                // found even when it follows immediately.
                sidx = iwl.IndexOf(sNumTag, eidx);
                if (sidx < 0)
                {
                    return sDatabaseNumberVersion;
                }
                eidx = iwl.IndexOf("&&", sidx + sNumTag.Length);

                if (eidx < 0)
                {
                    sDocNum = iwl.Substring(sidx + sNumTag.Length);
                }
                else
                {
                    sDocNum = iwl.Substring(sidx + sNumTag.Length, eidx - sidx - sNumTag.Length);
                }

                string sVerTag = "&&ver=";
                string sVer = string.Empty;
                sidx = iwl.IndexOf(sVerTag, eidx);
                if (sidx < 0)
                {
                    return sDatabaseNumberVersion;
                }
                eidx = iwl.IndexOf("&&", sidx + sVerTag.Length);

                if (eidx < 0)
                {
                    sVer = iwl.Substring(sidx + sVerTag.Length);
                }
                else
                {
                    sVer = iwl.Substring(sidx + sVerTag.Length, eidx - sidx - sVerTag.Length);
                }

                // The parts are joined as database!number.version, the form that GetDBNumVerFromID
                // and GetVersionFromID take apart.
                sDatabaseNumberVersion = String.Format("{0}!{1}.{2}", sDatabase, sDocNum, sVer);
            }
            Log.TraceExit(string.Format("return : {0}", sDatabaseNumberVersion));

            return sDatabaseNumberVersion;
        }
        #endregion

        /// <summary>
        /// With writeComment true, builds only {"comment": value}. Otherwise builds {"doc_profile":
        /// {...}} followed at the root by trustees, additionalProperties and warnings, which is the
        /// shape GetWDocumentFromJson and ReadWDocumentComments read back.
        /// </summary>
        private static string GetSealizedProfileFromDoc(IWDocument docprofile, bool writeComment)
        {
            if (docprofile == null)
            {
                return string.Empty;
            }

            // Comment mode returns "" for a null comment or one that converts to an empty string,
            // so no JSON is produced for it.
            if (writeComment)
            {
                object comment = docprofile.GetAttributeValueByID(WSProfileAttributeID.imProfileComment);
                if (comment == null)
                {
                    return string.Empty;
                }
                string strComment = Convert.ChangeType(comment, typeof(string)) as string;
                if (string.IsNullOrEmpty(strComment))
                {
                    return string.Empty;
                }
            }

            Log.TraceEnter();
            // The full profile carries a hash. A missing one is computed from the checksum of the
            // document's FilePath and stored on the caller's object, even when
            // WriteDocumentProfile was given a different path.
            if (!writeComment && string.IsNullOrEmpty(docprofile.Hash))
            {
                docprofile.Hash = FileUtil.GetFileChecksum(docprofile.FilePath);
            }

            StringBuilder strbuilder = new StringBuilder();
            // JsonTextWriter writes straight into strbuilder, and the using block flushes and
            // closes it before the text is taken.
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(strbuilder)))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartObject();

                if (writeComment)
                {
                    writer.WritePropertyName("comment");
                    writer.WriteValue(docprofile.GetAttributeValueByID(WSProfileAttributeID.imProfileComment));
                }
                else
                {// write doc profile

                    writer.WritePropertyName("doc_profile");
                    writer.WriteStartObject();

                    // access is written as the enum name and read back with Enum.Parse in
                    // CreateDocumentObjectFromJToken. None is omitted, so a reread object keeps
                    // the EffectiveRights a new WDocument starts with.
                    if (docprofile.EffectiveRights != WSAccessRights.ImAccessNone)
                    {
                        writer.WritePropertyName("access");
                        writer.WriteValue(docprofile.EffectiveRights.ToString());
                    }

                    // Writes author, class, the custom fields, name, extension and type. It may
                    // set Type on the document before writing it.
                    WriteCommonProfile2Json(docprofile, writer);

                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileCreateDate, "create_date", docprofile);
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileEditDate, "edit_date", docprofile);
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileEditProfileDate, "edit_profile_date", docprofile);

                    // The IDs from Custom1_description to Custom14_description are taken as
                    // consecutive. cidx gives custom1 to custom12 for the first twelve; after
                    // custom12 it becomes 13 and is reset to 29, so the last two are
                    // custom29_description and custom30_description.
                    // CreateDocumentObjectFromJToken and CreateWorkspaceObjectFromJToken use the
                    // same numbering.
                    int cidx = 1;
                    for (var idx = WSProfileAttributeID.imProfileCustom1_description; idx <= WSProfileAttributeID.imProfileCustom14_description; idx++)
                    {
                        SetStringProp(writer, idx, string.Format("custom{0}_description", cidx++), docprofile);
                        if (cidx == 13)
                        {
                            cidx = 29;// skip the extension
                        }
                    }

                    SetStringProp(writer, WSProfileAttributeID.imProfileAuthorDescription, "author_description", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileOperatorDescription, "operator_description", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileClassDescription, "class_description", docprofile);
                    // Both spellings carry the same subclass description so that either reader
                    // form finds it. When reading, "subclass_description" is applied last and
                    // wins.
                    SetStringProp(writer, WSProfileAttributeID.imProfileSubclassDescription, "sub_class_description", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileSubclassDescription, "subclass_description", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileTypeDescription, "type_description", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileIn_Use_By_Description, "in_use_by_description", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileLastUserDescription, "last_user_description", docprofile);

                    SetStringProp(writer, WSProfileAttributeID.imProfileDatabase, "database", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileDocNum, "document_number", docprofile);
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileFileCreateDate, "file_create_date", docprofile);
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileFileEditDate, "file_edit_date", docprofile);
                    // file_path is informative only: GetWDocumentFromPath replaces it with the
                    // path the profile was read from.
                    if (!string.IsNullOrEmpty(docprofile.FilePath))
                    {
                        writer.WritePropertyName("file_path");
                        writer.WriteValue(docprofile.FilePath);
                    }

                    if (!string.IsNullOrEmpty(docprofile.ID))
                    {
                        writer.WritePropertyName("id");
                        writer.WriteValue(docprofile.ID);
                    }

                    if (!string.IsNullOrEmpty(docprofile.InternalID))
                    {
                        writer.WritePropertyName("internal_id");
                        writer.WriteValue(docprofile.InternalID);
                    }

                    // IsVirtual and VirtualID keep this exact casing because the reader selects
                    // them by these names.
                    if (docprofile.IsVirtual)
                    {
                        writer.WritePropertyName("IsVirtual");
                        writer.WriteValue(true);
                        writer.WritePropertyName("VirtualID");
                        writer.WriteValue(docprofile.VirtualID);
                    }

                    if (!string.IsNullOrEmpty(docprofile.IWL))
                    {
                        writer.WritePropertyName("iwl");
                        writer.WriteValue(docprofile.IWL);
                    }

                    SetStringProp(writer, WSProfileAttributeID.imProfileVersion, "version", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileLastUser, "last_user", docprofile);

                    SetBoolProp(writer, WSProfileAttributeID.imProfileARC, "is_archived", docprofile);
                    SetBoolProp(writer, WSProfileAttributeID.imProfileIsRelated, "is_related", docprofile);
                    SetBoolProp(writer, WSProfileAttributeID.imProfileIsDeclared, "is_declared", docprofile);
                    SetBoolProp(writer, WSProfileAttributeID.imProfileIS_RESTORABLE, "is_restorable", docprofile);
                    SetBoolProp(writer, WSProfileAttributeID.imProfileIndexable, "indexable", docprofile);
                    SetBoolProp(writer, WSProfileAttributeID.imProfileIN_CICO, "is_checked_out", docprofile);
                    SetBoolProp(writer, WSProfileAttributeID.imProfileIS_IN_USE, "is_in_use", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileIn_Use_By, "in_use_by", docprofile);

                    // This string overload skips null and empty values. The attribute overload
                    // instead writes a changed attribute even when its value is null, as "".
                    SetStringProp(writer, docprofile.Parent_ID, "parent_id");
                    SetStringProp(writer, docprofile.workspace_id, "workspace_id");
                    SetStringProp(writer, docprofile.workspace_name, "workspace_name");

                    SetStringProp(writer, WSProfileAttributeID.imProfileCheckoutPath, "checkout_path", docprofile);
                    SetStringProp(writer, docprofile.checkout_location, "checkout_location");
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileCheckoutDate, "checkout_date", docprofile);
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileCheckoutDueDate, "checkout_due_date", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileCheckoutComments, "checkout_comments", docprofile);

                    SetStringProp(writer, WSProfileAttributeID.imProfileOperator, "operator", docprofile);
                    SetStringProp(writer, WSProfileAttributeID.imProfileSize, "size", docprofile);

                    // Document, email and document-shortcut types are written as the same strings
                    // that CreateDocumentObjectFromJToken maps back, and that reader compares them
                    // ignoring case.
                    if (docprofile.WSType != WSTypes.ImWSUnknown)
                    {
                        writer.WritePropertyName("wstype");
                        if (docprofile.WSType == WSTypes.ImWSDOCUMENT)
                        {
                            writer.WriteValue(TYPE_DOCUMENT);
                        }
                        else if (docprofile.WSType == WSTypes.ImWSEMAIL)
                        {
                            writer.WriteValue(TYPE_EMAIL);
                        }
                        else if (docprofile.WSType == WSTypes.ImWSDocShortcut)
                        {
                            writer.WriteValue(TYPE_DOCUMENT_SHORTCUT);
                        }
                    }

                    // hash sits inside doc_profile, and CreateDocumentObjectFromJToken restores it
                    // into Hash.
                    if (!string.IsNullOrEmpty(docprofile.Hash))
                    {
                        writer.WritePropertyName("hash");
                        writer.WriteValue(docprofile.Hash);
                    }
                    writer.WriteEndObject(); // end of "doc_profile"

                    // Trustees go at the root after doc_profile has been closed, which is where
                    // GetWDocumentFromJson looks for user_trustees and group_trustees.
                    AddUserGroupACLS(docprofile, writer);

                    if (docprofile.AdditionalProperties != null && docprofile.AdditionalProperties.Count > 0)
                    {
                        writer.WritePropertyName("additionalProperties");
                        writer.WriteStartObject();

                        // Each property is written under its own name. GetWDocumentFromJson later
                        // reads every value back as text.
                        foreach (IWAdditionalProperty property in docprofile.AdditionalProperties)
                        {
                            writer.WritePropertyName(property.Name);
                            writer.WriteValue(property.Value);
                        }
                        writer.WriteEndObject(); // end of "additionalProperties"
                    }

                    if (docprofile.RequiredFields != null && docprofile.RequiredFields.Length > 0)
                    {
                        writer.WritePropertyName("warnings");
                        writer.WriteStartObject();

                        writer.WritePropertyName("requiredFields");
                        string strRequiredFields = string.Empty;
                        foreach (WSProfileAttributeID pid in docprofile.RequiredFields)
                        {
                            if (!string.IsNullOrEmpty(strRequiredFields))
                            {
                                strRequiredFields += ",";
                            }
                            // Each ID is written without "imProfile", lower-cased and
                            // comma-joined, so imProfileCustom1 and imProfileDocNum give
                            // "custom1,docnum". The reader adds "imProfile" back, giving
                            // "imProfilecustom1".
                            strRequiredFields += (pid.ToString().Replace("imProfile", "").ToLowerInvariant());
                        }
                        writer.WriteValue(strRequiredFields);

                        writer.WriteEndObject(); // end of "warnings"
                    }
                }

                writer.WriteEndObject();
            }

            Log.TraceExit();
            return strbuilder.ToString();
        }

        /// <summary>
        /// Writes the fields shared by the stored profile and the new-version profile. It may
        /// change the document first by filling in a missing type.
        /// </summary>
        private static void WriteCommonProfile2Json(IWDocument docprofile, JsonWriter writer)
        {
            if (docprofile == null || writer == null)
            {
                return;
            }

            // assume ImProfileType is native type, and get the internal type from server's typesMapping
            if (docprofile.GetAttributeValueByID(WSProfileAttributeID.imProfileType) == null)
            {
                IWAppType apptype = docprofile.Server?.TypesMapping?.ItemByApp_Extension(docprofile.DocExtension);
                docprofile.Type = (apptype != null) ? apptype.ID : docprofile.DocExtension;
            }
            SetStringProp(writer, WSProfileAttributeID.imProfileAuthor, "author", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileClass, "class", docprofile);
            // cid keeps counting across all loops. Custom1–Custom20 become custom1–custom20,
            // CustomDate1–4 become custom21–24, CustomBool1–4 become custom25–28, and Custom29–30
            // become custom29–30; Custom31 is written by name. SetEmailStartingProperties uses the
            // same numbers.
            int cid = 1;
            for (var idx = WSProfileAttributeID.imProfileCustom1; idx <= WSProfileAttributeID.imProfileCustom20; idx++)
            {
                SetStringProp(writer, idx, string.Format("custom{0}", cid++), docprofile);
            }

            for (var idx = WSProfileAttributeID.imProfileCustomDate1; idx <= WSProfileAttributeID.imProfileCustomDate4; idx++)
            {
                SetDateTimeProp(writer, idx, string.Format("custom{0}", cid++), docprofile);
            }

            for (var idx = WSProfileAttributeID.imProfileCustomBool1; idx <= WSProfileAttributeID.imProfileCustomBool4; idx++)
            {
                SetBoolProp(writer, idx, string.Format("custom{0}", cid++), docprofile);
            }
            for (var idx = WSProfileAttributeID.imProfileCustom29; idx <= WSProfileAttributeID.imProfileCustom30; idx++)
            {
                SetStringProp(writer, idx, string.Format("custom{0}", cid++), docprofile);
            }
            SetStringProp(writer, WSProfileAttributeID.imProfileCustom31, string.Format("custom{0}", 31), docprofile);

            SetStringProp(writer, WSProfileAttributeID.imProfileDefaultSecurity, "default_security", docprofile);

            SetStringProp(writer, WSProfileAttributeID.imProfileDescription, "name", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileDocExt, "extension", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileType, "type", docprofile);

            // has_attachment and is_hipaa are written only when true, so false and absent look the
            // same to a reader.
            if (docprofile.HasAttachment)
            {
                writer.WritePropertyName("has_attachment");
                writer.WriteValue(true);
            }

            if (!string.IsNullOrEmpty(docprofile.content_type))
            {
                writer.WritePropertyName("content_type");
                writer.WriteValue(docprofile.content_type);
            }

            if (docprofile.IsHiPaa)
            {
                writer.WritePropertyName("is_hipaa");
                writer.WriteValue(true);
            }

            // Both spellings carry the same subclass so that either reader form finds it.
            SetStringProp(writer, WSProfileAttributeID.imProfileSubclass, "sub_class", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileSubclass, "subclass", docprofile);
        }

        /// <summary>
        /// Builds the JSON sent with a new document. Returns "" for a null document or when there
        /// is nothing to send.
        /// </summary>
        public static string GetStartingProfileForNewDoc(IWWeldaVoServer server, IWDocument docprofile, IWOptions wOptions, string strEmailComment = "")
        {
            Log.TraceEnter();
            if (docprofile == null)
            {
                return string.Empty;
            }

            StringBuilder strbuilder = new StringBuilder();
            // The class comes from the "weldaVo.Import.DocClass" option in the "common" section,
            // and is null when that option is unset.
            string classToSet = WOptionsManager.GetOptionValue(wOptions, "common", "weldaVo.Import.DocClass", null);

            // For .msg files in any case, the document's own Class replaces the option value. This
            // happens even when Class is null, which then drops the class from the output.
            if (docprofile != null && string.Compare(docprofile.DocExtension, "msg", true) == 0)
            {
                // class
                classToSet = docprofile.Class;//	User for email save
            }

            // Nothing is written unless a class is known, an email comment was passed, or the
            // document is a template; otherwise the method returns "". A .docx with no class
            // option, no comment and no template flag gives "".
            if ((classToSet != null) || !string.IsNullOrEmpty(strEmailComment) || (docprofile != null && docprofile.VirtualDocumentType == IWEnumVirtualDocumentType.ImVirtualDocumentTemplate))
            {
                using (JsonWriter writer = new JsonTextWriter(new StringWriter(strbuilder)))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartObject();
                    if (classToSet != null)
                    {
                        writer.WritePropertyName("class");
                        writer.WriteValue(classToSet);
                    }

                    if (docprofile != null)
                    {
                        // The comment written is the document's imProfileComment attribute. For
                        // non-templates, strEmailComment only decides whether that attribute is
                        // written.
                        if (docprofile.VirtualDocumentType == IWEnumVirtualDocumentType.ImVirtualDocumentTemplate)
                        {
                            SetStringProp(writer, WSProfileAttributeID.imProfileComment, "comment", docprofile);
                        }
                        else if (!string.IsNullOrEmpty(strEmailComment))
                        {
                            SetStringProp(writer, WSProfileAttributeID.imProfileComment, "comment", docprofile);
                        }

                        // Email fields are added only for .msg documents; for other documents this
                        // call writes nothing.
                        SetEmailStartingProperties(writer, docprofile);
                    }

                    writer.WriteEndObject();
                }
            }

            Log.TraceExit();
            if (strbuilder == null)
            {
                return null;
            }

            return strbuilder.ToString();
        }

        private static void SetEmailStartingProperties(JsonWriter writer, IWDocument docprofile)
        {
            Log.TraceEnter();
            // Throws instead of returning. The caller shown has already checked for null.
            if (docprofile == null)
            {
                throw new ArgumentNullException("IWDocument");
            }

            // The extension check ignores case. To, From, CC and BCC go through the string
            // overload, so values that are not strings, or are empty, are left out.
            if (!string.IsNullOrEmpty(docprofile.DocExtension))
            {
                if (string.Compare(docprofile.DocExtension, "msg", true) == 0)
                {
                    // Set To
                    SetStringProp(writer, docprofile.GetAttributeValueByID(WSProfileAttributeID.imProfileCustom13) as string, string.Format("custom{0}", 13));
                    // Set From
                    SetStringProp(writer, docprofile.GetAttributeValueByID(WSProfileAttributeID.imProfileCustom14) as string, string.Format("custom{0}", 14));
                    // Set CC
                    SetStringProp(writer, docprofile.GetAttributeValueByID(WSProfileAttributeID.imProfileCustom15) as string, string.Format("custom{0}", 15));
                    // Set BCC
                    SetStringProp(writer, docprofile.GetAttributeValueByID(WSProfileAttributeID.imProfileCustom16) as string, string.Format("custom{0}", 16));

                    // custom21, custom22 and custom25 match the numbers WriteCommonProfile2Json
                    // gives CustomDate1, CustomDate2 and CustomBool1.
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileCustomDate1, string.Format("custom{0}", 21), docprofile);
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileCustomDate2, string.Format("custom{0}", 22), docprofile);

                    SetBoolProp(writer, WSProfileAttributeID.imProfileCustomBool1, string.Format("custom{0}", 25), docprofile);

                    SetStringProp(writer, WSProfileAttributeID.imProfileMsgUid, "msg_id", docprofile);
                    SetDateTimeProp(writer, WSProfileAttributeID.imProfileSentDate, "sent_date", docprofile);
                }
            }
        }

        /// <summary>
        /// Builds the flat JSON for a new version: comment, common fields, file dates, wstype and
        /// trustees all at one level, without the doc_profile wrapper used for the stored profile.
        /// </summary>
        public static string GetStartingProfile4NewVersion(IWWeldaVoServer server, IWDocument docprofile, IWOptions wOptions)
        {
            Log.TraceEnter();
            // Unlike GetStartingProfileForNewDoc, a null document throws ArgumentNullException
            // instead of returning "".
            if (docprofile == null)
            {
                throw new ArgumentNullException("IWDocument");
            }

            StringBuilder strbuilder = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(strbuilder)))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartObject();

                // comment
                SetStringProp(writer, WSProfileAttributeID.imProfileComment, "comment", docprofile);

                // WriteCommonProfile2Json may set the document's Type before writing it.
                WriteCommonProfile2Json(docprofile, writer);

                SetDateTimeProp(writer, WSProfileAttributeID.imProfileFileCreateDate, "file_create_date", docprofile);
                SetDateTimeProp(writer, WSProfileAttributeID.imProfileFileEditDate, "file_edit_date", docprofile);


                if (docprofile.WSType != WSTypes.ImWSUnknown)
                {
                    writer.WritePropertyName("wstype");
                    if (docprofile.WSType == WSTypes.ImWSDOCUMENT)
                    {
                        writer.WriteValue(TYPE_DOCUMENT);
                    }
                    else if (docprofile.WSType == WSTypes.ImWSEMAIL)
                    {
                        writer.WriteValue(TYPE_EMAIL);
                    }
                    else if (docprofile.WSType == WSTypes.ImWSDocShortcut)
                    {
                        writer.WriteValue(TYPE_DOCUMENT_SHORTCUT);
                    }
                }

                // Add trustees if they exist
                AddUserGroupACLS(docprofile, writer);
                writer.WriteEndObject();
            }

            Log.TraceExit();
            return strbuilder.ToString();
        }

        /// <summary>
        /// Splits the ACL list into user and group arrays, written at the writer's current
        /// position.
        /// </summary>
        private static void AddUserGroupACLS(IWDocument docprofile, JsonWriter writer)
        {
            if (docprofile == null || writer == null)
            {
                return; //nothing to write
            }

            if (docprofile.documentSecurity != null && docprofile.documentSecurity.Count > 0)
            {
                // The foreach below casts each entry of documentSecurity to WACL, so the list has
                // to hold WACL objects.
                WACLs userACLs = new WACLs();
                WACLs groupACLs = new WACLs();
                //Make user and group ACLs
                foreach (WACL wacl in docprofile.documentSecurity)
                {
                    // Only type "user", in any case, counts as a user. Every other type, including
                    // null, goes to group_trustees.
                    if (string.Compare(wacl.type, "user", true) == 0)
                    {
                        userACLs.Add(wacl);
                    }
                    else
                    {
                        groupACLs.Add(wacl);
                    }
                }

                // Each array is written only when it has entries, so a reader finds no key rather
                // than an empty array. Clear affects only the lists built here, not
                // documentSecurity.
                if (userACLs.Count > 0)
                {
                    writer.WritePropertyName("user_trustees");
                    writer.WriteStartArray();

                    foreach (WACL wacl in userACLs)
                    {
                        WriteACL(writer, wacl);
                    }

                    writer.WriteEndArray();
                    userACLs.Clear();
                }

                if (groupACLs.Count > 0)
                {
                    writer.WritePropertyName("group_trustees");
                    writer.WriteStartArray();

                    foreach (WACL wacl in groupACLs)
                    {
                        WriteACL(writer, wacl);
                    }

                    writer.WriteEndArray();
                    groupACLs.Clear();
                }
            }
        }

        private static void WriteACL(JsonWriter writer, IWACL acl)
        {
            if (writer == null || acl == null)
            {
                return;
            }

            // All six fields are written for every entry, with null values written as JSON null.
            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(acl.id);

            writer.WritePropertyName("access");
            writer.WriteValue(acl.access);

            writer.WritePropertyName("access_level");
            writer.WriteValue(acl.access_level);

            writer.WritePropertyName("name");
            writer.WriteValue(acl.name);

            writer.WritePropertyName("sid");
            writer.WriteValue(acl.sid);

            writer.WritePropertyName("type");
            writer.WriteValue(acl.type);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets the version number from wsdoc ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static int GetVersionFromID(string id)
        {
            // Extract Version and set it
            if (!String.IsNullOrEmpty(id))
            {
                // The version is the text after the last '.', so "DB!1234.5" gives 5. No dot, a
                // dot at position 0, or a tail that FileUtil.IsNumeric rejects all give 0.
                int iver = id.LastIndexOf('.');
                if (iver > 0)
                {
                    string sID = id.Substring(iver + 1);
                    if (FileUtil.IsNumeric(sID))
                    {
                        return (int)Convert.ChangeType(sID, typeof(int));
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets the DB Num Ver from id
        /// The id format is DBName!DocNum.Version
        /// </summary>
        /// <param name="id"></param>
        /// <param name="num"></param>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static string GetDBNumVerFromID(string id, out long num, out long ver)
        {
            string db = string.Empty;
            // Both numbers start at 0 and db at "", so each early return reports zero for the
            // parts it did not parse.
            num = ver = 0;
            if (!String.IsNullOrEmpty(id))
            {
                // For "DB!1234.5", ver is 5, the last '!' at 2 gives db "DB", and num is 1234.
                // "1234.5" has no '!', so ver is 5 while num stays 0 and db stays "".
                int iver = id.LastIndexOf('.');
                if (iver <= 0)
                {
                    return db;
                }

                String sID = id.Substring(iver + 1);
                if (FileUtil.IsNumeric(sID))
                {
                    ver = (long)Convert.ChangeType(sID, typeof(long));
                }

                // LastIndexOf is used, so a '!' inside the database name stays in db. If the last
                // '!' comes after the last '.', as in "D.B!12", the length passed to Substring is
                // negative and ArgumentOutOfRangeException reaches the caller.
                int idb = id.LastIndexOf('!');
                if (idb <= 0)
                {
                    return db;
                }

                db = id.Substring(0, idb);
                sID = id.Substring(idb + 1, iver - idb - 1);
                if (FileUtil.IsNumeric(sID))
                {
                    num = (long)Convert.ChangeType(sID, typeof(long));
                }
            }
            return db;
        }
        public static void GetVersionIDFromJson(string jsondata, out string action, out IWObject idObj)
        {
            action = string.Empty;
            idObj = null;
            // The outputs default to "" and null, and empty input leaves them that way.
            if (string.IsNullOrEmpty(jsondata)) return;

            try
            {
                JObject jprofileObject = JObject.Parse(jsondata);
                if (jprofileObject != null)
                {
                    // A missing "message" sets action to null, not "". A WObject is created even
                    // when versionId or database is absent, with null passed for it.
                    action = jprofileObject.SelectToken("message")?.ToString();
                    string versID = jprofileObject.SelectToken("versionId")?.ToString();
                    string database = jprofileObject.SelectToken("database")?.ToString();

                    idObj = new WObject(database, versID);
                }
            }
            catch (System.Exception ex)
            {
                // Parse failures are published. The outputs then keep their defaults, or whatever
                // had been set before the exception.
                Log.PublishException(ExceptionType.ExceptionTypeComCatch, ex, "GetVersionIDFromJson");
            }
        }

        /// <summary>
        /// Writes an attribute as a string property. An attribute that is unchanged and null is
        /// skipped, while a changed one is written even when null, as "", so clearing a field
        /// reaches the output.
        /// </summary>
        private static void SetStringProp(JsonWriter writer, WSProfileAttributeID profid, string propname, IWDocument wDoc)
        {
            if (writer == null || wDoc == null)
            {
                return;
            }

            if (!wDoc.IsAttributeValueChanged(profid) && wDoc.GetAttributeValueByID(profid) == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(propname))
            {
                return;
            }

            var propval = wDoc.GetAttributeValueByID(profid);
            // ToString gives the stored object's text; a null value stays null here and is written
            // as "".
            string val = propval?.ToString();

            if (!wDoc.IsAttributeValueChanged(profid) && val.Length < 0)
            {
                return;
            }

            writer.WritePropertyName(propname);
            writer.WriteValue(val ?? "");
        }

        private static void SetStringProp(JsonWriter writer, string properties, string propname)
        {
            if (writer == null || string.IsNullOrEmpty(properties) || string.IsNullOrEmpty(propname))
            {
                return;
            }

            writer.WritePropertyName(propname);
            writer.WriteValue(properties);
        }

        private static void SetDateTimeProp(JsonWriter writer, WSProfileAttributeID profid, string propname, IWDocument wdoc)
        {
            // Null values are skipped; any other value has to be a DateTime.
            if (writer == null || wdoc == null || wdoc.GetAttributeValueByID(profid) == null || string.IsNullOrEmpty(propname))
            {
                return;
            }

            if (writer != null)
            {
                // The name is written before the value is read as DateTime?. A stored value of
                // another type makes .Value throw InvalidOperationException after the name is
                // already in the output.
                writer.WritePropertyName(propname);
            }

            // ToUniversalTime treats a DateTime of unspecified kind as local time and converts it.
            DateTime dt = (wdoc.GetAttributeValueByID(profid) as DateTime?).Value.ToUniversalTime();

            if (writer != null)
            {
                // Written as UTC with milliseconds and a Z suffix: month 3, day 5, hour 7 and
                // millisecond 45 appear as "-03-05T07" and ".045Z". The "00" format only sets a
                // minimum width, so four-digit years are written in full.
                writer.WriteValue(string.Format("{0:00}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.{6:000}Z",
                    dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond));
            }
        }

        private static void SetBoolProp(JsonWriter writer, WSProfileAttributeID profid, string propname, IWDocument wDoc)
        {
            if (writer == null || wDoc == null || wDoc.GetAttributeValueByID(profid) == null || string.IsNullOrEmpty(propname))
            {
                return;
            }

            object val = wDoc.GetAttributeValueByID(profid);
            if (val == null)
            {
                return;
            }
            // The conversion only checks that the value converts to bool; a non-boolean string
            // throws FormatException. The original object, not data, is what gets written, so the
            // JSON type follows the stored value.
            bool data = (bool)Convert.ChangeType(val, typeof(bool));

            if (writer != null)
            {
                writer.WritePropertyName(propname);
            }

            if (writer != null)
            {
                writer.WriteValue(val);
            }
        }

        /// <summary>
        /// Builds a document from profile JSON, then optionally overlays checkout details and the
        /// workspace id and name taken from separate JSON texts.
        /// </summary>
        public static IWDocument CreateEnhancedDocumentObjectFromJSON(string profile, string url = null, string checkout_info = null, string workspace_info = null)
        {
            IWDocument wdoc = null;
            if (!string.IsNullOrEmpty(profile))
            {
                // url is not passed on here, so the document gets no InternalID or ServerName from
                // it; url is used only for the workspace below.
                wdoc = CreateDocumentObjectFromJToken(profile);
                if (wdoc != null)
                {
                    if (!string.IsNullOrEmpty(checkout_info))
                    {
                        JToken jdocobj2 = null;
                        try
                        {
                            // Invalid checkout JSON is ignored silently, leaving the checkout
                            // fields read from the profile.
                            jdocobj2 = JToken.Parse(checkout_info);
                        }
                        catch
                        {
                        }
                        WCheckoutInfo cinfo = null;
                        if (jdocobj2 != null)
                        {
                            // Checkout values from checkout_info are set after the profile's and
                            // so win. A literal JSON null gives a token for which ToObject returns
                            // null, and reading cinfo then throws NullReferenceException, which
                            // this method does not catch.
                            cinfo = jdocobj2.ToObject<WCheckoutInfo>();
                            ((WDocument)wdoc).checkout_location = cinfo.checkout_location;
                            ((WDocument)wdoc).checkout_path = cinfo.checkout_path;
                            ((WDocument)wdoc).checkout_comments = cinfo.checkout_comment;
                            ((WDocument)wdoc).checkout_due_date = cinfo.checkout_due_date;
                            ((WDocument)wdoc).checkout_date = cinfo.checkout_date;
                        }
                    }
                    if (!string.IsNullOrEmpty(workspace_info))
                    {
                        // Only JSON whose wstype is "workspace" gives a workspace. Anything else
                        // leaves workspace_id and workspace_name as read from the profile.
                        IWWorkspace ws = WDocProfileManager.CreateWorkspaceObjectFromJToken(workspace_info, url);
                        if (ws != null)
                        {
                            ((WDocument)wdoc).workspace_id = ws.ID;
                            ((WDocument)wdoc).workspace_name = ws.Name;
                        }
                    }
                }
            }
            return wdoc;
        }

        public static IWDocument CreateDocumentObjectFromJToken(string profile, string url = null, string filePath = null)
        {
            if (string.IsNullOrEmpty(profile)) return null;

            try
            {
                // The try covers both parsing and building. Bad JSON, a top-level array
                // (JObject.Parse needs an object) and an exception inside the builder, such as an
                // unknown "access" name, all end as a logged warning and null.
                return CreateDocumentObjectFromJToken(JObject.Parse(profile), url, filePath);
            }
            catch
            {
                Log.Warn(string.Format("Not valid json file: {0}", profile));
            }
            return null;
        }

        private static IWDocument CreateDocumentObjectFromJToken(JToken profileObject, string url = null, string filePath = null)
        {
            // A null token, or one with no children (any scalar, or an empty object or array),
            // gives null.
            if (profileObject == null || !profileObject.HasValues) return null;

            // When the input is an array, the first element is used if it is an object, and the
            // fields below are read from it.
            JToken jdocobj = profileObject; // "data" : "object" 
            // [{...},{...}] uses the first object. [1, {...}] keeps the array, because its first
            // element is not an object, and is rejected below.
            if (jdocobj.Type != JTokenType.Object)
            {
                foreach (JToken token in jdocobj.Children())
                {
                    //[{ "profile" : { "database" : "AMER.D", "document_number" : 619419}, "access" : "none"}]
                    if (token.Type == JTokenType.Object) // trim off array
                    {
                        jdocobj = profileObject = token;
                    }
                    break;
                }
            }
            if (profileObject == null || !profileObject.HasValues || profileObject.Type != JTokenType.Object)
            {
                // The trace exit records the token type, so rejections show up in the log.
                Log.TraceExit(string.Format("profileObject's type is {0}", profileObject.Type));
                return null;
            }

            // Always a concrete WDocument, which the casts further down and in the callers rely
            // on.
            IWDocument wdoc = new WDocument();
            JToken jvalue = jdocobj.SelectToken("access");
            // Only a string "access" is parsed. Enum.Parse is case-sensitive and also accepts
            // numeric text; an unknown name throws ArgumentException to the caller.
            if (jvalue != null && jvalue.Type == JTokenType.String) // JSON format: "access" : "none",
            {
                ((WDocument)wdoc).EffectiveRights = (WSAccessRights)Enum.Parse(typeof(WSAccessRights), jvalue?.ToString());
            }

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, jdocobj?.SelectToken("author"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, jdocobj?.SelectToken("author_description"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileClass, jdocobj?.SelectToken("class"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileClassDescription, jdocobj?.SelectToken("class_description"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIn_Use_By_Description, jdocobj?.SelectToken("in_use_by_description"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileComment, jdocobj?.SelectToken("comment"));
            // content_type "5" is the value WriteDocumentProfile treats as an alias.
            wdoc.content_type = jdocobj?.SelectToken("content_type")?.ToString();
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileCreateDate, jdocobj?.SelectToken("create_date"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, jdocobj?.SelectToken("database"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, jdocobj?.SelectToken("default_security"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileDocNum, jdocobj?.SelectToken("document_number"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, jdocobj?.SelectToken("edit_date"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileEditProfileDate, jdocobj?.SelectToken("edit_profile_date"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileDocExt, jdocobj?.SelectToken("extension"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileUpdateDate, jdocobj?.SelectToken("activity_date"));

            // Without "extension", the extension comes from filePath, or else from FilePath, which
            // is not yet read from the JSON at this point. "C:\d\Report.DOCX" gives "docx", and a
            // path with no extension stores "", which is non-null.
            if (wdoc.GetAttributeValueByID(WSProfileAttributeID.imProfileDocExt) == null)
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = wdoc.FilePath;
                }

                if (!string.IsNullOrEmpty(filePath))
                {
                    // Update Extension
                    string ext = Path.GetExtension(filePath);
                    if (!string.IsNullOrEmpty(ext))
                    {
                        int nid = ext.IndexOf('.');
                        if (nid >= 0 && nid + 1 < ext.Length)
                        {

                            ext = ext.Substring(nid + 1).ToLowerInvariant();
                        }
                    }

                    wdoc.SetAttributeByID(WSProfileAttributeID.imProfileDocExt, ext);
                }

            }
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileFileCreateDate, jdocobj.SelectToken("file_create_date"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileFileEditDate, jdocobj.SelectToken("file_edit_date"));
            // FilePath is overwritten from "file_path", and is null when that key is absent. The
            // filePath argument therefore only feeds the extension, and GetWDocumentFromPath sets
            // FilePath afterwards.
            wdoc.FilePath = jdocobj.SelectToken("file_path")?.ToString();
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileHasAttachment, jdocobj.SelectToken("has_attachment"));
            wdoc.ID = jdocobj.SelectToken("id")?.ToString();
            (wdoc as WDocument).InternalID = jdocobj.SelectToken("internal_id")?.ToString();
            // InternalID is taken from the url only when the JSON had none, and ServerName only
            // while it is still empty.
            if (!string.IsNullOrEmpty(url) && string.IsNullOrEmpty(wdoc.InternalID))
            {
                (wdoc as WDocument).InternalID = WServerUrlManager.GetInternalID(url, wdoc.ID);
            }
            if (string.IsNullOrEmpty(wdoc.ServerName) && !string.IsNullOrEmpty(url))
            {
                wdoc.ServerName = UrlUtil.GetRelativeUrl(url, true);
            }

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileARC, jdocobj.SelectToken("is_archived"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIS_HIPAA, jdocobj.SelectToken("is_hipaa"));

            // VirtualID is "" rather than null when absent. IsVirtual is false when absent and
            // otherwise converted from the token.
            jvalue = jdocobj.SelectToken("VirtualID");
            wdoc.VirtualID = (jvalue != null) ? jvalue.ToString() : string.Empty;

            jvalue = jdocobj.SelectToken("IsVirtual");
            wdoc.IsVirtual = (jvalue != null) && (bool)Convert.ChangeType(jvalue, typeof(bool));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIndexable, jdocobj.SelectToken("indexable"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIS_IN_USE, jdocobj.SelectToken("is_in_use"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIn_Use_By, jdocobj.SelectToken("in_use_by"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIn_Use_By_Description, jdocobj?.SelectToken("in_use_by_description"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIN_CICO, jdocobj.SelectToken("is_checked_out"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutPath, jdocobj.SelectToken("checkout_path"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutDueDate, jdocobj.SelectToken("checkout_due_date"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutDate, jdocobj.SelectToken("checkout_date"));

            wdoc.checkout_location = jdocobj.SelectToken("checkout_location")?.ToString();

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutComments, jdocobj.SelectToken("checkout_comments"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIsDeclared, jdocobj.SelectToken("is_declared"));

            jvalue = jdocobj.SelectToken("is_latest");
            // IsLatest is 1 when "is_latest" is true, and -1 when it is false or absent; 0 is not
            // set here.
            wdoc.IsLatest = (jvalue != null && (bool)Convert.ChangeType(jvalue, typeof(bool))) ? 1 : -1;

            wdoc.Latest = jdocobj?.SelectToken("latest")?.ToString();
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileIS_RESTORABLE, jdocobj.SelectToken("is_restorable"));

            wdoc.IWL = jdocobj?.SelectToken("iwl")?.ToString();

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileLastUser, jdocobj?.SelectToken("last_user"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileDescription, jdocobj?.SelectToken("name"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileOperator, jdocobj?.SelectToken("operator"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileOperatorDescription, jdocobj?.SelectToken("operator_description"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileSize, jdocobj?.SelectToken("size"));


            // SDK return sub_class
            if (jdocobj?.SelectToken("sub_class") != null)
            {
                // Each spelling is applied only when present, so an absent key does not clear the
                // other. When both are present, "subclass" is applied last and wins, and likewise
                // "subclass_description" wins over "sub_class_description".
                wdoc.SetAttributeByID(WSProfileAttributeID.imProfileSubclass, jdocobj.SelectToken("sub_class"));
            }
            // NRT : couch returns subclass, the output profile must be a mixture of both
            if (jdocobj?.SelectToken("subclass") != null)
            {
                wdoc.SetAttributeByID(WSProfileAttributeID.imProfileSubclass, jdocobj.SelectToken("subclass"));
            }
            if (jdocobj?.SelectToken("sub_class_description") != null)
            {
                wdoc.SetAttributeByID(WSProfileAttributeID.imProfileSubclassDescription, jdocobj.SelectToken("sub_class_description"));
            }

            if (jdocobj?.SelectToken("subclass_description") != null)
            {
                wdoc.SetAttributeByID(WSProfileAttributeID.imProfileSubclassDescription, jdocobj.SelectToken("subclass_description"));
            }

            if (jdocobj.SelectToken("is_most_recent_activity") != null)
            {
                // Convert.ToBoolean on the token text accepts "True" and "false" in any case, and
                // a JSON true prints as "True". Text such as "1" throws FormatException.
                wdoc.IsMostRecentActivity = Convert.ToBoolean(jdocobj.SelectToken("is_most_recent_activity").ToString());
            }

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileType, jdocobj?.SelectToken("type"));
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileTypeDescription, jdocobj?.SelectToken("type_description"));

            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileVersion, jdocobj?.SelectToken("version"));

            wdoc.Parent_ID = jdocobj.SelectToken("parent_id")?.ToString();

            // Each enum value from imProfileCustom1 through imProfileCustom30 is paired in order
            // with custom1, custom2 and so on. The thirty names therefore line up only if those
            // thirty values are consecutive.
            int cidx = 1;
            for (var idx = WSProfileAttributeID.imProfileCustom1; idx <= WSProfileAttributeID.imProfileCustom30; idx++)
            {
                wdoc.SetAttributeByID(idx, jdocobj?.SelectToken(string.Format("custom{0}", cidx++)));
            }

            cidx = 1;
            // Same numbering as the writer: custom1_description to custom12_description, then
            // custom29_description and custom30_description.
            for (var idx = WSProfileAttributeID.imProfileCustom1_description; idx <= WSProfileAttributeID.imProfileCustom14_description; idx++)
            {
                wdoc.SetAttributeByID(idx, jdocobj?.SelectToken(string.Format("custom{0}_description", cidx++)));
                if (cidx == 13)
                {
                    cidx = 29;// skip the extension
                }
            }

            cidx = 31;
            wdoc.SetAttributeByID(WSProfileAttributeID.imProfileCustom31, jdocobj?.SelectToken(string.Format("custom{0}", cidx)));

            wdoc.workspace_id = jdocobj.SelectToken("workspace_id")?.ToString();
            wdoc.workspace_name = jdocobj.SelectToken("workspace_name")?.ToString();

            wdoc.Hash = jdocobj.SelectToken("hash")?.ToString();

            // A documentSecurity array replaces the ACLs. Reading stops at the first non-object
            // element, "remove" entries are skipped, and a repeated id replaces the earlier entry,
            // which moves to the end: A read, B, A full gives B then A full. An empty array still
            // sets an empty list, which stops GetWDocumentFromJson from reading the root trustees.
            // ValidateACL's access upgrade is not applied here.
            JToken jaclobj = jdocobj.SelectToken("documentSecurity");
            jvalue = jaclobj;
            if (jaclobj != null && jvalue.Type == JTokenType.Array)
            {
                IWACLs acls = new WACLs();
                foreach (JToken jacl in jvalue.Children())
                {
                    // in r7 sp4, SDK acl is done:
                    //"documentSecurity":[{
                    //    "id":"bo774-34","name":"Admin One", "type":"user",
                    //    "access":3,"access_level":"full_access"}],
                    if (jacl.Type != JTokenType.Object) // trim off array
                    {
                        break;
                    }

                    IWACL acl = jacl.ToObject<WACL>();
                    if (acl != null && !string.IsNullOrEmpty(acl.access_level))
                    {
                        if (string.Compare(acl.access_level, "remove", true) == 0)
                        {
                            continue;
                        }

                        if (acls.ItemById(acl.id) != null)
                        {//remove the old one
                            acls.RemoveById(acl.id);
                        }

                        acls.Add(acl);
                    }
                }
                wdoc.documentSecurity = acls;
            }

            // typeIndex sets the native type index, and NativeType is taken from "type". If "type"
            // is absent, ToString on the null token throws NullReferenceException.
            jvalue = jdocobj.SelectToken("typeIndex");
            if (jvalue != null)
            {
                object intValue = Convert.ChangeType(jvalue, typeof(int));
                wdoc.NativeTypeIndex = (int)intValue;
                wdoc.NativeType = jdocobj.SelectToken("type").ToString();
            }

            jvalue = jdocobj.SelectToken("wstype");
            if (jvalue != null)
            {
                // wstype is matched ignoring case. Any other value leaves WSType as a new
                // WDocument has it.
                if (string.Compare(jvalue.ToString(), TYPE_DOCUMENT, true) == 0)
                {
                    wdoc.WSType = WSTypes.ImWSDOCUMENT;
                }
                else if (string.Compare(jvalue.ToString(), TYPE_EMAIL, true) == 0)
                {
                    wdoc.WSType = WSTypes.ImWSEMAIL;
                }
                else if (string.Compare(jvalue.ToString(), TYPE_DOCUMENT_SHORTCUT, true) == 0)
                {
                    wdoc.WSType = WSTypes.ImWSDocShortcut;
                }
            }

            // For coauthoring WOps required
            jvalue = jdocobj.SelectToken("operations");
            // Operation names are lower-cased and values are stored as text; children that are not
            // properties are skipped.
            if (jvalue != null)
            {
                IWOptionKeys options = new WOptionKeys();
                foreach (JToken joption in jvalue.Children())
                {
                    if (!joption.HasValues)
                    {
                        continue;
                    }
                    JProperty aProp = joption as JProperty;
                    if (aProp != null && !string.IsNullOrEmpty(aProp.Name))
                    {
                        options.Add(aProp.Name.ToLowerInvariant(), aProp.Value.ToString());
                    }
                }
                wdoc.Operations = options;
            }

            return wdoc;
        }

        /// <summary>
        /// Returns null unless wstype is "workspace" in any case, so it can be tried on any item
        /// from a listing.
        /// </summary>
        public static IWWorkspace CreateWorkspaceObjectFromJToken(JToken obj, string url = null)
        {
            if (obj == null || !obj.HasValues || obj.SelectToken("wstype") == null) return null;

            // NOTE: admin API can return info about both Folders and Workspaces. So we need to check the type for the object as well
            if (string.Compare(obj.SelectToken("wstype").ToString(), TYPE_WORKSPACE, true) != 0) return null;

            IWWorkspace ws = new WWorkspace();
            // The indexer returns null for a missing key on an object, so a missing key passes
            // null just as a missing SelectToken result does.
            ws.SetAttributeByID(WSProfileAttributeID.imProfileUpdateDate, obj["activity_date"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, obj["author"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileClass, obj["class"]);
            // Same spelling order as for documents: "subclass" wins when both forms are present.
            if (obj.SelectToken("sub_class") != null)
            {
                ws.SetAttributeByID(WSProfileAttributeID.imProfileSubclass, obj.SelectToken("sub_class"));
            }
            if (obj.SelectToken("subclass") != null)
            {
                ws.SetAttributeByID(WSProfileAttributeID.imProfileSubclass, obj.SelectToken("subclass"));
            }
            ws.SetAttributeByID(WSProfileAttributeID.imProfileCreateDate, obj.SelectToken("create_date"));
            // custom1 to custom30 are read by name, then the descriptions with the same jump from
            // 12 to 29.
            int cidx = 1;
            for (var idx = WSProfileAttributeID.imProfileCustom1; idx <= WSProfileAttributeID.imProfileCustom30; idx++)
            {
                string prop = string.Format("custom{0}", cidx++);
                ws.SetAttributeByID(idx, obj[prop]);
            }

            cidx = 1;
            for (var idx = WSProfileAttributeID.imProfileCustom1_description; idx <= WSProfileAttributeID.imProfileCustom14_description; idx++)
            {
                ws.SetAttributeByID(idx, obj[string.Format("custom{0}_description", cidx)]);
                cidx++;
                if (cidx == 13)
                {
                    cidx = 29;// skip the extension
                }
            }

            ws.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, obj["author_description"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileOperatorDescription, obj["operator_description"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileClassDescription, obj["class_description"]);

            if (obj["sub_class_description"] != null)
            {
                ws.SetAttributeByID(WSProfileAttributeID.imProfileSubclassDescription, obj["sub_class_description"]);
            }

            if (obj["subclass_description"] != null)
            {
                ws.SetAttributeByID(WSProfileAttributeID.imProfileSubclassDescription, obj["subclass_description"]);
            }

            ws.SetAttributeByID(WSProfileAttributeID.imProfileTypeDescription, obj["type_description"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, obj["database"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, obj["default_security"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDocNum, obj["document_number"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, obj["edit_date"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileEditProfileDate, obj["edit_profile_date"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileHasAttachment, obj["has_attachment"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileExternalAsNormal, obj["is_external_as_normal"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileFileCreateDate, obj["file_create_date"]);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileFileEditDate, obj["file_edit_date"]);
            // Each flag is false when its key is absent. A present value goes through
            // Convert.ToBoolean on the token text, so non-boolean text throws FormatException.
            ws.Has_SubFolders = obj.SelectToken("has_subfolders") != null && Convert.ToBoolean(obj.SelectToken("has_subfolders").ToString());
            // InternalID is set only when a url is given, and is null otherwise.
            ws.ID = obj.SelectToken("id")?.ToString();
            (ws as WWorkspace).InternalID = !string.IsNullOrEmpty(url) ? WServerUrlManager.GetInternalID(url, ws.ID) : null;

            ws.SetAttributeByID(WSProfileAttributeID.imProfileIS_IN_USE, obj.SelectToken("is_in_use"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileIn_Use_By, obj.SelectToken("in_use_by"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileIndexable, obj.SelectToken("indexable"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileIN_CICO, obj.SelectToken("is_checked_out"));
            ws.Is_Container_Saved_Search = obj.SelectToken("is_container_saved_search") != null && Convert.ToBoolean(obj.SelectToken("is_container_saved_search").ToString());
            ws.Is_Content_Saved_Search = obj.SelectToken("is_content_saved_search") != null && Convert.ToBoolean(obj.SelectToken("is_content_saved_search").ToString());
            ws.SetAttributeByID(WSProfileAttributeID.imProfileIsExternal, obj.SelectToken("is_external"));
            ws.Is_External_as_normal = obj.SelectToken("is_external_as_normal") != null && Convert.ToBoolean(obj.SelectToken("is_external_as_normal").ToString());
            ws.Is_Hidden = obj.SelectToken("is_hidden") != null && Convert.ToBoolean(obj.SelectToken("is_hidden").ToString());

            ws.SetAttributeByID(WSProfileAttributeID.imProfileIS_HIPAA, obj["is_hipaa"]);

            ws.IWL = obj.SelectToken("iwl")?.ToString();

            ws.SetAttributeByID(WSProfileAttributeID.imProfileLastUser, obj.SelectToken("last_user"));

            ws.SetAttributeByID(WSProfileAttributeID.imProfileACL, obj.SelectToken("location"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDescription, obj.SelectToken("description"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileName, obj.SelectToken("name"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileOperator, obj.SelectToken("operator"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileRetainDays, obj.SelectToken("retain_days"));
            // Owner_Description is read from "operator_description", the same key used for
            // imProfileOperatorDescription above.
            ws.Owner = obj.SelectToken("owner")?.ToString();
            ws.Owner_Description = obj.SelectToken("operator_description")?.ToString();
            ws.SetAttributeByID(WSProfileAttributeID.imProfileSize, obj.SelectToken("size"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileSubType, obj.SelectToken("subtype"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileType, obj.SelectToken("type"));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileVersion, obj.SelectToken("version"));

            // WSType is fixed to workspace whatever the subtype.
            ws.WSType = WSTypes.ImWSWorkspace;

            return ws;
        }

        public static IWWorkspace CreateWorkspaceObjectFromJToken(string wsProfile, string url = null)
        {
            if (string.IsNullOrEmpty(wsProfile)) return null;

            try
            {
                // Parse errors and build errors both become a warning and null; a top-level array
                // is rejected by JObject.Parse.
                return CreateWorkspaceObjectFromJToken(JObject.Parse(wsProfile), url);
            }
            catch
            {
                Log.Warn(string.Format("Not valid json file: {0}", wsProfile));
            }
            return null;
        }

        public static IWWorkspaceShortcut CreateWorkspaceShortcutObjectFromJToken(JToken obj, string url = null)
        {
            // Unlike CreateWorkspaceObjectFromJToken, an object without children is not rejected
            // here; only the wstype check applies, ignoring case.
            if (obj == null || obj.SelectToken("wstype") == null)
                return null;

            // NOTE: admin API can return info about both Folders and Workspaces. So we need to check the type for the object as well
            if (string.Compare(obj.SelectToken("wstype").ToString(), TYPE_WORKSPACE_SHORTCUT, true) != 0)
                return null;

            IWWorkspaceShortcut wsShortcut = new WWorkspaceShortcut();

            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, obj.SelectToken("database"));
            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, obj.SelectToken("default_security"));
            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileCreateDate, obj.SelectToken("create_date"));
            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, obj["edit_date"]);

            JToken jval = obj.SelectToken("has_subfolders");
            // Each flag is false when its key is absent.
            wsShortcut.Has_SubFolders = jval != null && Convert.ToBoolean(jval.ToString());
            wsShortcut.ID = obj.SelectToken("id")?.ToString();
            (wsShortcut as WWorkspaceShortcut).InternalID = !string.IsNullOrEmpty(url) ? WServerUrlManager.GetInternalID(url, wsShortcut.ID) : null;
            jval = obj.SelectToken("is_container_saved_search");
            wsShortcut.Is_Container_Saved_Search = jval != null && Convert.ToBoolean(jval.ToString());
            jval = obj.SelectToken("is_content_saved_search");
            wsShortcut.Is_Content_Saved_Search = jval != null && Convert.ToBoolean(jval.ToString());

            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileIsExternal, obj.SelectToken("is_external"));
            jval = obj.SelectToken("is_external_as_normal");
            wsShortcut.Is_External_as_normal = jval != null && Convert.ToBoolean(jval.ToString());
            jval = obj.SelectToken("is_hidden");
            wsShortcut.Is_Hidden = jval != null && Convert.ToBoolean(jval.ToString());

            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileName, obj.SelectToken("name"));
            wsShortcut.Owner = obj.SelectToken("owner")?.ToString();
            // owner_description is stored as imProfileAuthorDescription.
            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, obj.SelectToken("owner_description"));
            wsShortcut.Parent_ID = obj.SelectToken("parent_id")?.ToString();

            JToken targetObj = obj.SelectToken("target");
            if (targetObj != null)
            {
                ((WWorkspaceShortcut)wsShortcut).TargetDatabase = targetObj.SelectToken("database")?.ToString();
                ((WWorkspaceShortcut)wsShortcut).TargetID = targetObj.SelectToken("id")?.ToString();
                ((WWorkspaceShortcut)wsShortcut).TargetSubType = targetObj.SelectToken("subtype")?.ToString();
                // TargetWStype is set only for a target wstype of exactly "workspace" (ordinal
                // comparison).
                if (targetObj.SelectToken("wstype") != null && targetObj.SelectToken("wstype").ToString() == TYPE_WORKSPACE)
                {
                    ((WWorkspaceShortcut)wsShortcut).TargetWStype = WSTypes.ImWSWorkspace;
                }
            }

            wsShortcut.WSType = WSTypes.ImWSWorkspaceShortcut;

            wsShortcut.IWL = obj.SelectToken("iwl")?.ToString();

            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileACL, obj.SelectToken("location"));
            wsShortcut.SetAttributeByID(WSProfileAttributeID.imProfileDescription, obj.SelectToken("description"));

            return wsShortcut;
        }

        /// <summary>
        /// Removes all three streams and then any sidecar files named after the file's base name.
        /// It does not take the shared lock.
        /// </summary>
        public static void RemoveDocumentProfile(string filePath)
        {
            Log.TraceEnter();
            // These removals sit outside the try, so their exceptions reach the caller.
            WADSManager.RemoveAlternateStream(filePath, ADS_NAME);
            WADSManager.RemoveAlternateStream(filePath, ADS_COMMENT_NAME);
            WADSManager.RemoveAlternateStream(filePath, ADS_CONTEXT_NAME);
            try
            {
                string folderPath = Path.GetDirectoryName(filePath);
                string filename = Path.GetFileNameWithoutExtension(filePath);
                // Sidecars share the base name: for "C:\d\a.docx" the candidates are "C:\d\a.prf",
                // "C:\d\a.mhc" and "C:\d\a.ctx", the same names "C:\d\a.pdf" would use. Errors in
                // this block are swallowed.
                string altStreamNameProf = Path.Combine(folderPath, filename + ".prf");
                string altStreamNameComment = Path.Combine(folderPath, filename + ".mhc");
                string altStreamNameOpenCtx = Path.Combine(folderPath, filename + ".ctx");
                if (FileUtil.FileExists(altStreamNameProf) == 1)
                {
                    File.Delete(altStreamNameProf);
                }
                if (FileUtil.FileExists(altStreamNameComment) == 1)
                {
                    File.Delete(altStreamNameComment);
                }
                if (FileUtil.FileExists(altStreamNameOpenCtx) == 1)
                {
                    File.Delete(altStreamNameOpenCtx);
                }
            }
            catch { }
            Log.TraceExit();
        }

        public static IWObject CreateWObjectFromJToken(JToken obj, string url = null)
        {
            if (obj == null || obj.SelectToken("wstype") == null)
                return null;

            // Tries each builder in turn and returns the first match. Their wstype filters accept
            // distinct strings, so at most one matches; document and email items give null because
            // no document builder is tried.
            IWObject iwobj = CreateFolderObjectFromJToken(obj, url);
            if (iwobj != null) return iwobj;

            iwobj = CreateFolderShortcutObjectFromJToken(obj, url);
            if (iwobj != null) return iwobj;

            iwobj = CreateWorkspaceObjectFromJToken(obj, url);
            if (iwobj != null) return iwobj;

            iwobj = CreateWorkspaceShortcutObjectFromJToken(obj, url);
            if (iwobj != null) return iwobj;

            iwobj = CreateDocumentShortcutObjectFromJToken(obj, url);
            if (iwobj != null) return iwobj;

            return null;
        }

        public static IWFolder CreateFolderObjectFromJToken(JToken fldobj, string url = null)
        {
            // Accepts "folder" and "documentSearchFolder", ignoring case.
            if (fldobj == null || fldobj.SelectToken("wstype") == null) return null;

            // NOTE: admin API can return info about both Folders and Workspaces. So we need to check the type for the object as well
            if (string.Compare(fldobj.SelectToken("wstype").ToString(), TYPE_FOLDER, true) != 0 && string.Compare(fldobj.SelectToken("wstype").ToString(), TYPE_DOCUMENT_SEARCH_FOLDER, true) != 0)
                return null;

            WFolder folder = new WFolder();
            folder.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, fldobj.SelectToken("database"));
            folder.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, fldobj.SelectToken("default_security"));

            folder.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, fldobj.SelectToken("edit_date"));
            // EffectiveRights starts at None and is replaced by Enum.Parse of
            // "effective_security", which throws for an unknown name; there is no catch here.
            folder.EffectiveRights = WSAccessRights.ImAccessNone;
            string effectSecurity = fldobj.SelectToken("effective_security")?.ToString();
            if (!string.IsNullOrEmpty(effectSecurity))
            {
                folder.EffectiveRights = (WSAccessRights)Enum.Parse(typeof(WSAccessRights), effectSecurity);
            }
            folder.Folder_Type = fldobj.SelectToken("folder_type")?.ToString();
            folder.Has_SubFolders = fldobj.SelectToken("has_subfolders") != null && Convert.ToBoolean(fldobj.SelectToken("has_subfolders").ToString());
            folder.Has_Documents = fldobj.SelectToken("has_documents") != null && Convert.ToBoolean(fldobj.SelectToken("has_documents").ToString());

            folder.ID = fldobj.SelectToken("id")?.ToString();
            folder.InternalID = !string.IsNullOrEmpty(url) ? WServerUrlManager.GetInternalID(url, folder.ID) : null;
            folder.Is_Container_Saved_Search = fldobj.SelectToken("is_container_saved_search") != null ? Convert.ToBoolean(fldobj.SelectToken("is_container_saved_search").ToString()) : false;
            folder.Is_Content_Saved_Search = fldobj.SelectToken("is_content_saved_search") != null ? Convert.ToBoolean(fldobj.SelectToken("is_content_saved_search").ToString()) : false;
            folder.SetAttributeByID(WSProfileAttributeID.imProfileIsExternal, fldobj.SelectToken("is_external"));
            folder.Is_External_as_normal = fldobj.SelectToken("is_external_as_normal") != null ? Convert.ToBoolean(fldobj.SelectToken("is_external_as_normal").ToString()) : false;
            folder.Is_Hidden = fldobj.SelectToken("is_hidden") != null ? Convert.ToBoolean(fldobj.SelectToken("is_hidden").ToString()) : false;

            folder.SetAttributeByID(WSProfileAttributeID.imProfileDescription, fldobj.SelectToken("description"));
            folder.SetAttributeByID(WSProfileAttributeID.imProfileName, fldobj.SelectToken("name"));
            folder.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, fldobj.SelectToken("author"));
            // "owner" is applied after "author", and "owner_description" after
            // "author_description", so when both are present the owner values remain.
            folder.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, fldobj.SelectToken("owner"));
            folder.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, fldobj.SelectToken("author_description"));
            folder.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, fldobj.SelectToken("owner_description"));
            folder.SetAttributeByID(WSProfileAttributeID.imProfileClass, fldobj.SelectToken("class"));
            // Subclass keys are applied in the order shown, so "subclass" and
            // "subclass_description" win over the underscored forms when both are present.
            if (fldobj.SelectToken("sub_class") != null)
            {
                folder.SetAttributeByID(WSProfileAttributeID.imProfileSubclass, fldobj.SelectToken("sub_class"));
            }
            if (fldobj.SelectToken("sub_class_description") != null)
            {
                folder.SetAttributeByID(WSProfileAttributeID.imProfileSubclassDescription, fldobj.SelectToken("sub_class_description"));
            }
            if (fldobj.SelectToken("subclass") != null)
            {
                folder.SetAttributeByID(WSProfileAttributeID.imProfileSubclass, fldobj.SelectToken("subclass"));
            }
            if (fldobj.SelectToken("subclass_description") != null)
            {
                folder.SetAttributeByID(WSProfileAttributeID.imProfileSubclassDescription, fldobj.SelectToken("subclass_description"));
            }
            folder.Parent_ID = fldobj.SelectToken("parent_id")?.ToString();

            folder.SetAttributeByID(WSProfileAttributeID.imProfileSubType, fldobj.SelectToken("subtype"));
            folder.View_Type = fldobj.SelectToken("view_type")?.ToString();
            folder.Workspace_ID = fldobj.SelectToken("workspace_id")?.ToString();
            folder.Workspace_Name = fldobj.SelectToken("workspace_name")?.ToString();

            // This choice uses ordinal ==, while the filter above ignored case, so wstype "Folder"
            // passes the filter but ends as ImWSUnknown.
            if (fldobj.SelectToken("wstype").ToString() == TYPE_FOLDER)
            {
                folder.WSType = WSTypes.ImWSFolder;
            }
            else if (fldobj["wstype"].ToString() == TYPE_DOCUMENT_SEARCH_FOLDER)
            {
                folder.WSType = WSTypes.ImWSSavedSearch;
            }
            else if (fldobj["wstype"].ToString() == TYPE_WORKSPACE)
            {
                folder.WSType = WSTypes.ImWSWorkspace;
            }
            else
            {
                folder.WSType = WSTypes.ImWSUnknown;
            }
            return folder;
        }

        public static IWFolderShortcut CreateFolderShortcutObjectFromJToken(JToken fldobj, string url = null)
        {
            if (fldobj == null || fldobj.SelectToken("wstype") == null)
                return null;

            // NOTE: admin API can return info about both Folders and Workspaces. So we need to check the type for the object as well
            if (string.Compare(fldobj.SelectToken("wstype").ToString(), TYPE_FOLDER_SHORTCUT) != 0)
                return null;

            // Only an exact, case-sensitive "folder_shortcut" gets this far, so the WSType chosen
            // below is ImWSFolderShortcut.
            IWFolderShortcut foldsht = new WFolderShortcut();
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, fldobj.SelectToken("database"));
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, fldobj.SelectToken("default_security"));
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, fldobj.SelectToken("edit_date"));
            foldsht.Is_External_as_normal = fldobj.SelectToken("is_external_as_normal") != null ? Convert.ToBoolean(fldobj.SelectToken("is_external_as_normal")?.ToString()) : false;
            foldsht.Folder_Type = fldobj.SelectToken("folder_type")?.ToString();
            foldsht.Has_SubFolders = fldobj.SelectToken("has_subfolders") != null ? Convert.ToBoolean(fldobj.SelectToken("has_subfolders").ToString()) : false;
            foldsht.ID = fldobj.SelectToken("id")?.ToString();
            (foldsht as WFolderShortcut).InternalID = !string.IsNullOrEmpty(url) ? WServerUrlManager.GetInternalID(url, foldsht.ID) : null;
            foldsht.Is_Container_Saved_Search = fldobj.SelectToken("is_container_saved_search") != null ? Convert.ToBoolean(fldobj.SelectToken("is_container_saved_search")?.ToString()) : false;
            foldsht.Is_Content_Saved_Search = fldobj.SelectToken("is_content_saved_search") != null ? Convert.ToBoolean(fldobj.SelectToken("is_content_saved_search")?.ToString()) : false;
            foldsht.Is_Hidden = fldobj.SelectToken("is_hidden") != null ? Convert.ToBoolean(fldobj.SelectToken("is_hidden")?.ToString()) : false;

            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileName, fldobj.SelectToken("name"));
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileDescription, fldobj.SelectToken("description"));
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, fldobj.SelectToken("author"));
            // When both forms are present, the owner values win over the author ones.
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, fldobj.SelectToken("owner"));
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, fldobj.SelectToken("author_description"));
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, fldobj.SelectToken("owner_description"));
            foldsht.Parent_ID = fldobj.SelectToken("parent_id")?.ToString();
            foldsht.SetAttributeByID(WSProfileAttributeID.imProfileSubType, fldobj.SelectToken("subtype"));
            (foldsht as WFolderShortcut).View_Type = fldobj.SelectToken("view_type")?.ToString();
            if (fldobj.SelectToken("wstype").ToString() == TYPE_FOLDER_SHORTCUT)
            {
                foldsht.WSType = WSTypes.ImWSFolderShortcut;
            }
            else if (fldobj.SelectToken("wstype").ToString() == TYPE_FOLDER)
            {
                foldsht.WSType = WSTypes.ImWSFolder;
            }

            JToken targetObj = fldobj.SelectToken("target");
            if (targetObj != null)
            {
                foldsht.TargetDatabase = targetObj.SelectToken("database")?.ToString();
                foldsht.TargetFolder_Type = targetObj.SelectToken("folder_type")?.ToString();
                foldsht.TargetID = targetObj.SelectToken("id")?.ToString();
                foldsht.TargetSubType = targetObj.SelectToken("subtype")?.ToString();
                // The target wstype maps folder, workspace and documentSearchFolder by exact
                // match; any other value leaves TargetWStype unset.
                String strType = targetObj.SelectToken("wstype")?.ToString();
                if (!String.IsNullOrEmpty(strType))
                {
                    if (strType == TYPE_FOLDER)
                    {
                        foldsht.TargetWStype = WSTypes.ImWSFolder;
                    }
                    else if (strType == TYPE_WORKSPACE)
                    {
                        foldsht.TargetWStype = WSTypes.ImWSWorkspace;
                    }
                    else if (strType == TYPE_DOCUMENT_SEARCH_FOLDER)
                    {
                        foldsht.TargetWStype = WSTypes.ImWSSavedSearch;
                    }
                }
            }

            return foldsht;
        }

        public static IWDocumentShortcut CreateDocumentShortcutObjectFromJToken(JToken docobj, string url = null)
        {
            if (docobj == null || docobj.SelectToken("wstype") == null)
                return null;

            // NOTE: admin API can return info about both Folders and Workspaces. So we need to check the type for the object as well
            if (string.Compare(docobj.SelectToken("wstype").ToString(), TYPE_DOCUMENT_SHORTCUT) != 0)
                return null;

            // Only an exact "document_shortcut" reaches here, because the compare above is
            // case-sensitive.
            IWDocumentShortcut doc = new WDocumentShortcut();
            doc.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, docobj.SelectToken("database"));

            doc.SetAttributeByID(WSProfileAttributeID.imProfileDocNum, docobj.SelectToken("document_number"));

            ((IWObject)doc).ID = docobj.SelectToken("id")?.ToString();
            ((IWObject)doc).ID = docobj.SelectToken("shortcut_id")?.ToString();
            // ID was set from "id" and then from "shortcut_id", so the value kept is shortcut_id,
            // which is null when that key is absent. InternalID below is built from that value.
            doc.IWL = docobj?.SelectToken("iwl")?.ToString();

            doc.SetAttributeByID(WSProfileAttributeID.imProfileDescription, docobj?.SelectToken("name"));
            doc.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, docobj.SelectToken("default_security"));

            doc.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, docobj.SelectToken("edit_date"));
            doc.SetAttributeByID(WSProfileAttributeID.imProfileVersion, docobj.SelectToken("version"));

            (doc as WDocumentShortcut).InternalID = !string.IsNullOrEmpty(url) ? WServerUrlManager.GetInternalID(url, ((IWObject)doc).ID) : null;

            doc.WSType = WSTypes.ImWSDocShortcut;

            // The target document_number is converted from its text to long, and is 0 when absent;
            // non-numeric text throws FormatException. TargetWSType is set only for exactly
            // "document".
            JToken targetObj = docobj.SelectToken("target");
            if (targetObj != null)
            {
                ((WDocumentShortcut)doc).TargetDatabase = targetObj.SelectToken("database")?.ToString();
                ((WDocumentShortcut)doc).TargetDoc_Type = targetObj.SelectToken("doc_type")?.ToString();
                ((WDocumentShortcut)doc).TargetDocument_Number = targetObj.SelectToken("document_number") != null ? (long)Convert.ChangeType(targetObj.SelectToken("document_number").ToString(), typeof(long)) : 0;
                ((WDocumentShortcut)doc).TargetID = targetObj.SelectToken("id")?.ToString();
                ((WDocumentShortcut)doc).TargetName = targetObj.SelectToken("name")?.ToString();
                ((WDocumentShortcut)doc).TargetType = targetObj.SelectToken("type")?.ToString();
                string wsType = targetObj.SelectToken("wstype")?.ToString();
                if (!string.IsNullOrEmpty(wsType))
                {
                    if (wsType == TYPE_DOCUMENT)
                        ((WDocumentShortcut)doc).TargetWSType = WSTypes.ImWSDOCUMENT;
                }
            }

            return doc;
        }

        /// <summary>
        /// Backup document profile into another alternate stream
        /// </summary>
        /// <param name="filePath"></param>
        public static void BackupDocumentProfile(string filePath)
        {
            try
            {
                StringBuilder profile;
                // ReadWDocumentProfile prefers an existing backup copy, so when one exists its own
                // text is what gets written back to the backup location.
                IWDocument wDoc = ReadWDocumentProfile(filePath, out profile);// backup profile
                if (profile != null && profile.Length > 0)
                {
                    // File.WriteAllText writes to the path from GetWritableAltStreamName and
                    // replaces any previous content.
                    File.WriteAllText(WADSManager.GetWritableAltStreamName(filePath, ADS_NAME), profile.ToString());
                }

                StringBuilder commentProfile;
                ReadWDocumentComments(wDoc, filePath, out commentProfile);
                // Read Comment from ads (mhc)
                commentProfile = WADSManager.ReadAlternateStream(filePath, ADS_COMMENT_NAME);
                if (commentProfile != null && commentProfile.Length > 0)
                {
                    File.WriteAllText(WADSManager.GetWritableAltStreamName(filePath, ADS_COMMENT_NAME), commentProfile.ToString());
                }
            }
            catch (Exception e)
            {
                // Failures are published, and the caller gets no indication.
                Log.PublishException(ExceptionType.ExceptionTypeComCatch, e, "BackupDocumentProfile");
            }
        }

        /// <summary>
        /// It is used to Write profile into capacity backup, please make sure your profile is Truth.
        /// </summary>
        /// <param name="wDoc"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool WriteBackupDocumentProfile(IWDocument wDoc, string filePath)
        {
            try
            {
                if (wDoc == null || string.IsNullOrEmpty(filePath))
                {
                    return false;
                }

                // Serializing the full profile may fill the document's Hash from the file
                // checksum. The comment text may be "", which is still passed to
                // WriteBackupProfile.
                string strprofile = GetSealizedProfileFromDoc(wDoc, false);
                WADSManager.WriteBackupProfile(filePath, ADS_NAME, strprofile, false);
                string commentProfile = GetSealizedProfileFromDoc(wDoc, true);
                WADSManager.WriteBackupProfile(filePath, ADS_COMMENT_NAME, commentProfile, false);
                // Returns true whenever no exception was thrown by either serialization or either
                // write.
                return true;
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.ExceptionTypeComCatch, e, "BackupDocumentProfile");
            }
            return false;
        }

        /// <summary>
        /// Restore profile from BACKUP stream.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="deleteBackup">delete backup</param>
        public static void RestoreDocumentProfile(string filePath, bool deleteBackup = true)
        {
            try
            {
                string name;
                // For each of the profile and comment streams, the backup file is copied into the
                // primary stream only when that stream does not exist; an existing primary stream
                // is kept as is.
                name = WADSManager.GetWritableAltStreamName(filePath, ADS_NAME);
                if (FileUtil.FileExists(name) == 1)
                {
                    bool delete = true;
                    if (!WADSManager.DefaultAlternateStreamExists(filePath, ADS_NAME))
                    {
                        // The backup file is deleted only when deleteBackup is set and the primary
                        // either already existed or the write reported success. A failed copy
                        // therefore leaves the backup file in place.
                        delete = WADSManager.WriteAlternateStream(filePath, ADS_NAME, File.ReadAllText(name), true);
                    }
                    if (deleteBackup & delete)
                    {
                        File.Delete(name);
                    }
                }
                name = WADSManager.GetWritableAltStreamName(filePath, ADS_COMMENT_NAME);
                if (FileUtil.FileExists(name) == 1)
                {
                    bool delete = true;
                    if (!WADSManager.DefaultAlternateStreamExists(filePath, ADS_COMMENT_NAME))
                    {
                        delete = WADSManager.WriteAlternateStream(filePath, ADS_COMMENT_NAME, File.ReadAllText(name), true);
                    }
                    if (deleteBackup & delete)
                    {
                        File.Delete(name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.ExceptionTypeComCatch, e, "RestoreDocumentProfile");
            }
        }

        /// <param name="wdoc"></param>
        /// <param name="ctx"></param>
        public static void WriteDocumentInteropContext(IWDocument wdoc, IWDocumentInteropContext ctx)
        {
            try
            {
                // Written only when the document's file exists. The stored text is whatever
                // ctx.ToString() returns, and GetDocumentInteropContext later hands it to
                // WDocumentInteropContext.FromJson. A null wdoc or ctx throws inside the try and
                // is only published.
                if (FileUtil.FileExists(wdoc.FilePath) == 1)
                {
                    WADSManager.WriteAlternateStream(wdoc.FilePath, ADS_CONTEXT_NAME, ctx.ToString(), true);
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.ExceptionTypeComCatch, e, "WriteDocumentOpenContext");
            }
        }

        /// <param name="wdoc"></param>
        /// <returns></returns>
        public static IWDocumentInteropContext GetDocumentInteropContext(IWDocument wdoc, bool deleteAfterGet = false)
        {
            IWDocumentInteropContext ctx = null;
            try
            {
                if (FileUtil.FileExists(wdoc.FilePath) == 1)
                {
                    // Backup copy first, then the primary stream.
                    StringBuilder context = WADSManager.ReadBackupProfile(wdoc.FilePath, ADS_CONTEXT_NAME);
                    if (context != null && context.Length > 0)
                    {
                        ctx = WDocumentInteropContext.FromJson(context.ToString());
                    }

                    if (ctx == null)
                    {
                        context = WADSManager.ReadAlternateStream(wdoc.FilePath, ADS_CONTEXT_NAME);
                        // If the primary stream gives null, ToString throws and the catch
                        // publishes it. null is then returned, and the stream is not deleted.
                        ctx = WDocumentInteropContext.FromJson(context.ToString());
                    }

                    // deleteAfterGet removes only the primary stream, and only when the file
                    // exists.
                    if (deleteAfterGet)
                    {
                        WADSManager.RemoveAlternateStream(wdoc.FilePath, ADS_CONTEXT_NAME);
                    }
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.ExceptionTypeComCatch, e, "GetDocumentOpenContext");
            }
            return ctx;
        }

        public static bool RemoveRequestProfileCtx(IWDocument wDoc, IWDocumentInteropContext ctx)
        {
            // A file path is required. Without a context argument, the stored context is read
            // without deleting it.
            if (wDoc == null || string.IsNullOrEmpty(wDoc.FilePath))
            {
                return false;
            }
            if (ctx == null)
            {
                ctx = GetDocumentInteropContext(wDoc, false);
            }

            // Removes the context stream and returns true only when the context has
            // RequestedProfile set; otherwise the stream stays and false is returned.
            if (ctx != null && ctx.RequestedProfile)
            {
                WADSManager.RemoveAlternateStream(wDoc.FilePath, ADS_CONTEXT_NAME);
                return true;
            }

            return false;
        }
        

        /// <summary>
        /// Restore local profile with wserver doc if missing (profile corruption)
        /// </summary>
        /// <param name="wServerDoc"></param>
        /// <returns>false: not changed</returns>
        public static bool ReplaceLocalProfileIfMissing(IWDocument wServerDoc, IWOptions wOptions = null)
        {
            Log.TraceEnter();
            bool replaced = false;
            if (wServerDoc == null)
            {
                return replaced;
            }

            // The path is filled in on the server document itself: checkout_path first, then the
            // full path from WDocumentManager.GetDocumentFullPath.
            if (string.IsNullOrEmpty(wServerDoc.FilePath))
            {
                wServerDoc.FilePath = wServerDoc.checkout_path;
            }

            if (string.IsNullOrEmpty(wServerDoc.FilePath))
            {
                wServerDoc.FilePath = WDocumentManager.GetDocumentFullPath(wServerDoc, wOptions, false, true);
            }

            // Nothing happens when the file does not exist, and false is returned.
            if (FileUtil.FileExists(wServerDoc.FilePath) == 1)
            {
                // GetWDocumentFromPath applies the Recent-folder filter, so a file not in Recent
                // reads as null and is handled like a missing profile.
                IWDocument wDocLocal = GetWDocumentFromPath(wServerDoc.FilePath);
                if (wDocLocal == null)// prf corrupted
                {
                    Log.Warn("Update " + wServerDoc.FilePath + "'s Prf due to it was missing. ");
                    // WriteDocumentProfile swallows its own errors, so replaced becomes true even
                    // when that write failed.
                    WriteDocumentProfile(wServerDoc, wServerDoc.FilePath);
                    replaced = true;
                }
                else if (wServerDoc.IsCheckedOut != wDocLocal.IsCheckedOut
                    || string.Compare(wServerDoc.checkout_path, wDocLocal.checkout_path, true) != 0
                    || MiscUtility.IsSameTime(wServerDoc.FileModifyDate, wDocLocal.FileModifyDate) != 0)// checkout state changed
                {
                    // The local profile is rewritten when any of these differs from the server's:
                    // the checked-out flag, the checkout path (ignoring case), or the file modify
                    // time. The time counts as different when MiscUtility.IsSameTime returns
                    // non-zero.
                    Log.Warn(string.Format("Update {0}'s Prf due to its profile was out of sync: local: {1}, {2} vs. server: checkedout={3} and {4}.",
                          wServerDoc.FilePath, wDocLocal.IsCheckedOut, wDocLocal.FileModifyDate, wServerDoc.IsCheckedOut, wServerDoc.FileModifyDate));
                    WriteDocumentProfile(wServerDoc, wServerDoc.FilePath);
                    replaced = true;
                }
            }

            Log.TraceExit();
            return replaced;
        }
    }
}
