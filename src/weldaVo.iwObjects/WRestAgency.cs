using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The REST calls of one server, grouped by the objects they work on.
    /// </summary>
    public class WRestAgency : IWRestAgency
    {
        private readonly IWWeldaVoServer _server;
        private WRestDocumentAgent _documentAgent;

        public WRestAgency(IWWeldaVoServer server)
        {
            _server = server;
        }

        public IWDocumentAgent DocumentAgent => _documentAgent ?? (_documentAgent = new WRestDocumentAgent { Server = _server });
    }

    /// <summary>
    /// Base of the agents: runs a call and keeps how it ended. A server that answers with an
    /// error status, or does not answer, makes the call return the fallback value with the
    /// status, the server's error message and the exception kept.
    /// </summary>
    public abstract class WRestAgentBase : WRestApiBase, IWRestAgentStatus
    {
        public string LastRequestError { get; private set; } = string.Empty;

        public int LastReturnCode { get; private set; }

        public Exception LastRequestException { get; private set; }

        protected T Call<T>(string what, Func<T> call, T fallback)
        {
            LastRequestError = string.Empty;
            LastRequestException = null;
            try
            {
                T result = call();
                LastReturnCode = (int)HttpStatusCode.OK;
                return result;
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                LastReturnCode = response != null ? (int)response.StatusCode : -1;
                LastRequestError = ReadError(response) ?? ex.Message;
                LastRequestException = ex;
                Log.Warn($"{what}: {LastReturnCode} {LastRequestError}");
                return fallback;
            }
            catch (JsonException ex)
            {
                LastReturnCode = (int)HttpStatusCode.OK;
                LastRequestError = "the server's answer could not be read: " + ex.Message;
                LastRequestException = ex;
                Log.Warn($"{what}: {LastRequestError}");
                return fallback;
            }
        }

        /// <summary>
        /// The message of the server's {"error":{"message":...}} answer, or null.
        /// </summary>
        private static string ReadError(HttpWebResponse response)
        {
            if (response == null)
                return null;
            try
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (string)JObject.Parse(reader.ReadToEnd())["error"]?["message"];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The REST calls on documents, under {RestHostUrl}/v2/customers/{customer}/libraries/{library}/documents.
    /// Documents come back with the server's display name and their profile as
    /// WDocProfileManager reads it.
    /// </summary>
    public class WRestDocumentAgent : WRestAgentBase, IWDocumentAgent
    {
        private const string DOCUMENTS = "libraries/{0}/documents";

        /// <summary>
        /// GET .../documents/{id}: the version with the object's id; the library is the object's
        /// database, else the id's "DATABASE!" part.
        /// </summary>
        public IWDocument GetDocument(IWObject wObject)
        {
            Log.TraceEnter(wObject?.ID);
            string operation = DocumentOperation(wObject);
            IWDocument doc = Call("GetDocument " + wObject.ID, () => ToDocument(Get<JObject>(operation, null)?["data"]), null);
            Log.TraceExit(doc?.ID);
            return doc;
        }

        /// <summary>
        /// The profile as GetDocument reads it: the server answers a document with its profile.
        /// </summary>
        public IWDocument GetDocumentProfile(IWObject wObject) => GetDocument(wObject);

        /// <summary>
        /// POST .../documents/{id}/history with the entry; the server adds who and when.
        /// </summary>
        public bool UpdateDocumentHistory(IWDocument wDoc, WDocumentHistory history)
        {
            Log.TraceEnter(wDoc?.ID);
            if (history == null)
                throw new ArgumentNullException(nameof(history));
            string operation = DocumentOperation(wDoc) + "/history";
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(history));
            bool kept = Call("UpdateDocumentHistory " + wDoc.ID, () =>
            {
                CreateRequest<WHttpPostRequest>().Send(OperationUrl(operation), "application/json", body);
                return true;
            }, false);
            Log.TraceExit(kept.ToString());
            return kept;
        }

        /// <summary>
        /// GET .../documents/{id}/history.
        /// </summary>
        public WDocumentHistory[] GetDocumentHistory(IWDocument wDoc)
        {
            Log.TraceEnter(wDoc?.ID);
            string operation = DocumentOperation(wDoc) + "/history";
            WDocumentHistory[] entries = Call("GetDocumentHistory " + wDoc.ID,
                () => Get<JObject>(operation, null)?["data"]?.ToObject<WDocumentHistory[]>() ?? new WDocumentHistory[0], null);
            Log.TraceExit($"count: {entries?.Length}");
            return entries;
        }

        /// <summary>
        /// GET .../documents/search with the query's fields and values.
        /// </summary>
        public IWDocument[] GetDocuments(string database, WRestQuery query, out bool noAccess)
        {
            Log.TraceEnter(database);
            if (string.IsNullOrEmpty(database))
                throw new ArgumentNullException(nameof(database));

            string operation = string.Format(DOCUMENTS, Uri.EscapeDataString(database)) + "/search";
            IWDocument[] docs = Call("GetDocuments " + database, () =>
            {
                var data = Get<JObject>(operation, query ?? Query)?["data"] as JArray;
                return data?.Select(ToDocument).Where(d => d != null).ToArray() ?? new IWDocument[0];
            }, null);
            noAccess = docs == null && (LastReturnCode == (int)HttpStatusCode.Forbidden || LastReturnCode == (int)HttpStatusCode.Unauthorized);
            Log.TraceExit($"count: {docs?.Length}");
            return docs;
        }

        /// <summary>
        /// POST .../libraries/{database}/documents/virtual: a new document number, kept for the
        /// document until it is filed (its id "DATABASE!number.1"), or empty.
        /// </summary>
        public string GetVirtualDocument(string database)
        {
            Log.TraceEnter(database);
            if (string.IsNullOrEmpty(database))
                throw new ArgumentNullException(nameof(database));
            string operation = string.Format(DOCUMENTS, Uri.EscapeDataString(database)) + "/virtual";
            string id = Call("GetVirtualDocument " + database, () => (string)Post(operation)?["data"]?["id"], null) ?? string.Empty;
            Log.TraceExit(id);
            return id;
        }

        /// <summary>
        /// POST .../documents/{id}/virtual: the id the document's next version will have, or
        /// empty.
        /// </summary>
        public string GetVirtualVersion(IWDocument wDoc)
        {
            Log.TraceEnter(wDoc?.ID);
            string operation = DocumentOperation(wDoc) + "/virtual";
            string id = Call("GetVirtualVersion " + wDoc.ID, () => (string)Post(operation)?["data"]?["id"], null) ?? string.Empty;
            Log.TraceExit(id);
            return id;
        }

        /// <summary>
        /// GET .../documents/{id}/download into the file (its folder is created).
        /// </summary>
        public bool DownloadDocument(IWDocument wDoc, string filePath, IWEnumAttemptFileOperation op)
        {
            Log.TraceEnter($"{wDoc?.ID} ({op})");
            string url = OperationUrl(DocumentOperation(wDoc) + "/download");
            bool done = Call("DownloadDocument " + wDoc.ID, () =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                DownloadFile(Server.Token?.ToString(), url, filePath);
                return true;
            }, false);
            Log.TraceExit(done.ToString());
            return done;
        }

        /// <summary>
        /// POST .../documents/{id}/lock with the checkout path and this machine.
        /// </summary>
        public IWDocument LockDocument(IWDocument wDoc, string checkoutPath)
        {
            Log.TraceEnter(wDoc?.ID);
            string operation = DocumentOperation(wDoc) + "/lock";
            byte[] body = Encoding.UTF8.GetBytes(new JObject
            {
                ["checkout_path"] = checkoutPath,
                ["checkout_location"] = Environment.MachineName,
                ["comments"] = wDoc.checkout_comments,
            }.ToString(Formatting.None));
            IWDocument doc = Call("LockDocument " + wDoc.ID,
                () => ToDocument(JObject.Parse(CreateRequest<WHttpPostRequest>().Send(OperationUrl(operation), "application/json", body))["data"]), null);
            Log.TraceExit(doc?.ID);
            return doc;
        }

        /// <summary>
        /// POST .../documents/{id}/checkin with the file and, in its "json" part, the profile
        /// changes and keep_locked; the version comes back with the document's local file.
        /// </summary>
        public IWDocument CheckinDocument(IWDocument wDoc, string filePath, bool keepCheckedOut)
        {
            Log.TraceEnter(wDoc?.ID);
            string operation = DocumentOperation(wDoc) + "/checkin";
            JObject profile = Profile(wDoc, null);
            profile["keep_locked"] = keepCheckedOut;
            IWDocument doc = Call("CheckinDocument " + wDoc.ID,
                () => ToDocument(Upload<WHttpPostRequest, JObject, JObject>(operation, filePath, profile)["data"]), null);
            if (doc != null)
                doc.FilePath = wDoc.FilePath;
            Log.TraceExit(doc?.ID);
            return doc;
        }

        /// <summary>
        /// POST .../libraries/{database}/documents with the file and, in its "json" part, the
        /// virtual document's profile, the folder (parent_id, workspace_id), the reserved id and,
        /// when lockIt, the checkout to this machine.
        /// </summary>
        public IWDocument CreateNewDocument(IWFolder folder, IWDocument virtualDoc, string filePath, string comments, bool lockIt)
        {
            Log.TraceEnter(virtualDoc?.ID);
            if (virtualDoc == null)
                throw new ArgumentNullException(nameof(virtualDoc));
            string database = folder?.Database ?? virtualDoc.Database;
            if (string.IsNullOrEmpty(database))
                throw new ArgumentException("the library of the new document is not known", nameof(folder));
            JObject profile = Profile(virtualDoc, comments);
            profile["parent_id"] = folder?.ID ?? virtualDoc.Parent_ID;
            profile["workspace_id"] = folder?.Workspace?.ID ?? virtualDoc.workspace_id;
            profile["workspace_name"] = folder?.Workspace?.Name ?? virtualDoc.workspace_name;
            if (virtualDoc.IsVirtual && !string.IsNullOrEmpty(virtualDoc.VirtualID))
                profile["id"] = virtualDoc.VirtualID;
            Lock(profile, lockIt, virtualDoc.FilePath ?? filePath);
            string operation = string.Format(DOCUMENTS, Uri.EscapeDataString(database));
            IWDocument doc = Call("CreateNewDocument " + database,
                () => ToDocument(Upload<WHttpPostRequest, JObject, JObject>(operation, filePath, profile)["data"]), null);
            Log.TraceExit(doc?.ID);
            return doc;
        }

        /// <summary>
        /// POST .../documents/{original id}/versions with the file and, in its "json" part, the new
        /// version's profile and, when lockIt, the checkout to this machine.
        /// </summary>
        public IWDocument CreateNewVersion(IWDocument original, IWDocument newVersion, string filePath, string comments, bool lockIt)
        {
            Log.TraceEnter(original?.ID);
            JObject profile = Profile(newVersion ?? original, comments);
            Lock(profile, lockIt, newVersion?.checkout_path ?? filePath);
            string operation = DocumentOperation(original) + "/versions";
            IWDocument doc = Call("CreateNewVersion " + original.ID,
                () => ToDocument(Upload<WHttpPostRequest, JObject, JObject>(operation, filePath, profile)["data"]), null);
            Log.TraceExit(doc?.ID);
            return doc;
        }

        /// <summary>
        /// POST .../documents/{id}/lock with the checkout's path, comment and due date.
        /// </summary>
        public IWDocument CheckoutDocument(IWDocument wDoc, WCheckoutInfo checkoutInfo)
        {
            Log.TraceEnter(wDoc?.ID);
            string operation = DocumentOperation(wDoc) + "/lock";
            var body = new JObject
            {
                ["checkout_path"] = checkoutInfo?.checkout_path ?? wDoc.checkout_path,
                ["checkout_location"] = Environment.MachineName,
                ["comments"] = checkoutInfo?.checkout_comment,
            };
            if (checkoutInfo != null && checkoutInfo.checkout_due_date != DateTime.MinValue)
                body["checkout_due_date"] = checkoutInfo.checkout_due_date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
            IWDocument doc = Call("CheckoutDocument " + wDoc.ID, () => ToDocument(Post(operation, body)["data"]), null);
            Log.TraceExit(doc?.ID);
            return doc;
        }

        /// <summary>
        /// DELETE .../documents/{id}/lock; the document released then shows no checkout.
        /// </summary>
        public bool UnlockDocument(IWDocument wDoc)
        {
            Log.TraceEnter(wDoc?.ID);
            string operation = DocumentOperation(wDoc) + "/lock";
            bool released = Call("UnlockDocument " + wDoc.ID, () =>
            {
                CreateRequest<WHttpDeleteRequest>().Send(OperationUrl(operation));
                return true;
            }, false);
            if (released)
            {
                wDoc.SetAttributeByID(WSProfileAttributeID.imProfileIN_CICO, false);
                wDoc.in_use_by = null;
                wDoc.checkout_path = null;
                wDoc.checkout_location = null;
            }
            Log.TraceExit(released.ToString());
            return released;
        }

        /// <summary>
        /// POST .../documents/{source id}/related with the fixed-format document's id.
        /// </summary>
        public bool RelateFixedFormatDocument(IWDocument sourceDocument, IWDocument fixedFormatDocument)
        {
            Log.TraceEnter(sourceDocument?.ID);
            string operation = DocumentOperation(sourceDocument) + "/related";
            bool kept = Call("RelateFixedFormatDocument " + sourceDocument.ID, () =>
            {
                Post(operation, new JObject { ["id"] = fixedFormatDocument?.ID, ["relation"] = "fixed_format" });
                return true;
            }, false);
            Log.TraceExit(kept.ToString());
            return kept;
        }

        /// <summary>
        /// GET .../documents/{id}: its checkout fields copied into the document.
        /// </summary>
        public bool UpdateDocumentCheckoutInfo(IWDocument wDoc)
        {
            IWDocument current = GetDocument(wDoc);
            if (current == null)
                return false;
            wDoc.SetAttributeByID(WSProfileAttributeID.imProfileIN_CICO, current.IsCheckedOut);
            wDoc.in_use_by = current.in_use_by;
            wDoc.checkout_path = current.checkout_path;
            wDoc.checkout_location = current.checkout_location;
            wDoc.checkout_date = current.checkout_date;
            return true;
        }

        /// <summary>
        /// The "latest" of the version's profile.
        /// </summary>
        public string GetLatestVersionId(IWObject wObject) => GetDocument(wObject)?.Latest ?? string.Empty;

        /// <summary>
        /// GET .../documents/{id}: its checkout fields.
        /// </summary>
        public WCheckoutInfo GetDocumentCheckoutInfo(IWObject wObject)
        {
            IWDocument doc = GetDocument(wObject);
            return doc == null ? null : new WCheckoutInfo
            {
                checkout_path = doc.checkout_path,
                checkout_location = doc.checkout_location,
                checkout_comment = doc.checkout_comments,
                checkout_date = doc.checkout_date,
                checkout_due_date = doc.checkout_due_date,
            };
        }

        private JObject Post(string operation, JObject body = null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes((body ?? new JObject()).ToString(Formatting.None));
            return JObject.Parse(CreateRequest<WHttpPostRequest>().Send(OperationUrl(operation), "application/json", bytes));
        }

        /// <summary>
        /// The profile fields a new document or version takes from the document
        /// (WDocProfileManager.GetStartingProfile4NewVersion), the comments when given.
        /// </summary>
        private JObject Profile(IWDocument wDoc, string comments)
        {
            JObject profile = JObject.Parse(WDocProfileManager.GetStartingProfile4NewVersion(Server, wDoc, WServerMgr.Instance.Options));
            if (!string.IsNullOrEmpty(comments))
                profile["comment"] = comments;
            return profile;
        }

        private static void Lock(JObject profile, bool lockIt, string checkoutPath)
        {
            if (!lockIt)
                return;
            profile["keep_locked"] = true;
            profile["checkout_path"] = checkoutPath;
            profile["checkout_location"] = Environment.MachineName;
        }

        private IWDocument ToDocument(JToken profile)
        {
            if (profile == null || profile.Type != JTokenType.Object)
                return null;
            IWDocument doc = WDocProfileManager.CreateDocumentObjectFromJToken(profile.ToString(Formatting.None), Server.Url);
            if (doc != null)
                doc.ServerName = Server.Display_name;
            return doc;
        }

        /// <summary>
        /// libraries/{database}/documents/{id} for the object.
        /// </summary>
        private static string DocumentOperation(IWObject wObject)
        {
            if (wObject == null || string.IsNullOrEmpty(wObject.ID))
                throw new ArgumentException("the object has no id", nameof(wObject));
            string database = !string.IsNullOrEmpty(wObject.Database) ? wObject.Database : DatabaseOf(wObject.ID);
            if (string.IsNullOrEmpty(database))
                throw new ArgumentException($"the library of {wObject.ID} is not known", nameof(wObject));
            return string.Format(DOCUMENTS, Uri.EscapeDataString(database)) + "/" + Uri.EscapeDataString(wObject.ID);
        }

        private static string DatabaseOf(string id)
        {
            int bang = id.IndexOf('!');
            return bang > 0 ? id.Substring(0, bang) : null;
        }
    }
}
