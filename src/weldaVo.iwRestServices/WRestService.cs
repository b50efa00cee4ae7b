using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwRestServices
{
    /// <summary>
    /// The session with a server's REST API: login, session check and logout, and the logged-in
    /// user's lists (recent, checked out, matters, favorites), with the last
    /// error of a call kept in LastError and LastErrorCode (the HTTP status, or -1 when the
    /// server did not answer).
    /// </summary>
    public class WRestService
    {
        public WRestService(string restHostUrl)
        {
            RestHostUrl = restHostUrl;
        }

        public string RestHostUrl { get; }

        /// <summary>
        /// The user id to log in as.
        /// </summary>
        public string LoginUser { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The user id the server knows the logged-in user by.
        /// </summary>
        public string UserID { get; private set; }

        public string FullName { get; private set; }

        public string Email { get; private set; }

        public string CustomerID { get; private set; }

        public string Token { get; private set; }

        public string LastError { get; private set; }

        public int LastErrorCode { get; private set; }

        /// <summary>
        /// True when the server answers at its API root.
        /// </summary>
        public bool Ping() => Call("GET", "", null) != null;

        /// <summary>
        /// What the server tells about itself at its API root (API versions, product, web
        /// application version and capabilities); null when it does not answer.
        /// </summary>
        public JObject GetServerInfo() => Call("GET", "", null);

        /// <summary>
        /// Logs in with LoginUser and Password; 0 on success, else LastErrorCode.
        /// </summary>
        public int Login()
        {
            var answer = Call("POST", "/v2/session/login",
                new JObject { ["user_id"] = LoginUser, ["password"] = Password ?? "" });
            if (answer == null)
                return LastErrorCode == 0 ? -1 : LastErrorCode;
            var data = answer["data"];
            Token = (string)data["X-Auth-Token"];
            CustomerID = (string)data["customer_id"];
            UserID = (string)data["user"]?["id"];
            FullName = (string)data["user"]?["full_name"];
            Email = (string)data["user"]?["email"];
            return 0;
        }

        /// <summary>
        /// True while the server accepts the token.
        /// </summary>
        public bool IsSessionValid() => Token != null && Call("GET", "/v2/session", null) != null;

        public void Logout()
        {
            if (Token != null)
                Call("DELETE", "/v2/session", null);
            Token = null;
        }

        /// <summary>
        /// GET .../documents/recent: the documents edited in the last numberOfDays days (0: any
        /// time), newest first; only the latest version of each with IW_RECENTDOCUMENT_LATEST, and
        /// only the document types in filterTypes when it has any. 0 on success, else
        /// LastErrorCode with LastError in lastError.
        /// </summary>
        public int GetRecentDocuments(WSRecentDocumentTypes documentTypes, int numberOfDays, int numberOfItems, int offset,
            bool includeTotal, List<string> filterTypes, out IWObjects documents, out int totalCount, ref string lastError)
        {
            var query = new WRestQuery();
            query.Add("days", numberOfDays.ToString(CultureInfo.InvariantCulture));
            query.Add("latest", documentTypes.HasFlag(WSRecentDocumentTypes.IW_RECENTDOCUMENT_LATEST) ? "true" : "false");
            return GetList("documents/recent", query, numberOfItems, offset, includeTotal, filterTypes, null,
                out documents, out totalCount, ref lastError);
        }

        /// <summary>
        /// GET .../documents/checked-out: the documents the logged-in user has checked out.
        /// </summary>
        public int GetAllCheckoutDocuments(int numberOfItems, bool includeTotal, List<string> filterTypes,
            out IWObjects documents, out int totalCount, ref string lastError)
        {
            return GetList("documents/checked-out", new WRestQuery(), numberOfItems, 0, includeTotal, filterTypes, null,
                out documents, out totalCount, ref lastError);
        }

        /// <summary>
        /// GET .../workspaces/recent: the workspaces edited in the last numberOfDays days (0: any
        /// time), newest first, of the library database (every library when it is empty).
        /// </summary>
        public int GetRecentWorkspaces(int numberOfDays, int numberOfItems, int offset, bool includeTotal, string database,
            out IWObjects workspaces, out int totalCount, ref string lastError)
        {
            var query = new WRestQuery();
            query.Add("days", numberOfDays.ToString(CultureInfo.InvariantCulture));
            return GetList("workspaces/recent", query, numberOfItems, offset, includeTotal, null, database,
                out workspaces, out totalCount, ref lastError);
        }

        /// <summary>
        /// GET .../folders/recent: as GetRecentWorkspaces, for folders.
        /// </summary>
        public int GetRecentFolders(int numberOfDays, int numberOfItems, int offset, bool includeTotal, string database,
            out IWObjects folders, out int totalCount, ref string lastError)
        {
            var query = new WRestQuery();
            query.Add("days", numberOfDays.ToString(CultureInfo.InvariantCulture));
            return GetList("folders/recent", query, numberOfItems, offset, includeTotal, null, database,
                out folders, out totalCount, ref lastError);
        }

        /// <summary>
        /// GET .../matters: the logged-in user's matter workspaces.
        /// </summary>
        public int GetMyMatters(int numberOfItems, int offset, bool includeTotal, string database,
            out IWObjects matters, out int totalCount, ref string lastError)
        {
            return GetList("matters", new WRestQuery(), numberOfItems, offset, includeTotal, null, database,
                out matters, out totalCount, ref lastError);
        }

        /// <summary>
        /// GET .../favorites: the logged-in user's favorite workspaces, folders and documents; the
        /// documents only of the types in filterTypes when it has any.
        /// </summary>
        public int GetMyFavorites(int numberOfItems, int offset, bool includeTotal, List<string> filterTypes, string database,
            out IWObjects favorites, out int totalCount, ref string lastError)
        {
            return GetList("favorites", new WRestQuery(), numberOfItems, offset, includeTotal, filterTypes, database,
                out favorites, out totalCount, ref lastError);
        }

        /// <summary>
        /// GET .../libraries/{library}/folders/{id}: the folder (or workspace) the object names,
        /// with its workspace. 0 on success, else LastErrorCode with LastError in message; the
        /// caller names itself for the log.
        /// </summary>
        public int GetDmsFolder(IWObject wObject, string caller, out IWFolder folder, ref string message)
        {
            folder = null;
            string database = wObject?.Database;
            if (string.IsNullOrEmpty(database) && wObject?.ID?.IndexOf('!') > 0)
                database = wObject.ID.Substring(0, wObject.ID.IndexOf('!'));
            var answer = string.IsNullOrEmpty(database) ? null : Call("GET", $"/v2/customers/{Uri.EscapeDataString(CustomerID ?? "")}/libraries/" +
                $"{Uri.EscapeDataString(database)}/folders/{Uri.EscapeDataString(wObject.ID)}", null);
            folder = answer?["data"] == null ? null : WDocProfileManager.CreateFolderObjectFromJToken(answer["data"], RestHostUrl);
            if (folder == null)
            {
                message = string.IsNullOrEmpty(LastError) ? $"no folder {wObject?.ID}" : LastError;
                Log.Warn($"{caller}: {message}");
                return LastErrorCode == 0 ? -1 : LastErrorCode;
            }
            folder.ServerName = wObject.ServerName ?? UrlUtil.GetRelativeUrl(RestHostUrl, true);
            return 0;
        }

        /// <summary>
        /// GET /v2/customers/{customer}/{list} with the query, the page, the document types and
        /// the library, the answer's objects made by WDocProfileManager. totalCount is the
        /// server's count of all matches when includeTotal, else the number returned.
        /// </summary>
        private int GetList(string list, WRestQuery query, int numberOfItems, int offset, bool includeTotal,
            List<string> filterTypes, string database, out IWObjects objects, out int totalCount, ref string lastError)
        {
            objects = null;
            totalCount = 0;
            query.Add("limit", numberOfItems.ToString(CultureInfo.InvariantCulture));
            query.Add("offset", offset.ToString(CultureInfo.InvariantCulture));
            if (includeTotal)
                query.Add("total", "true");
            foreach (string type in filterTypes ?? new List<string>())
                query.Add("type", type);
            if (!string.IsNullOrEmpty(database))
                query.Add("library", database);

            var answer = Call("GET", $"/v2/customers/{Uri.EscapeDataString(CustomerID ?? "")}/{list}?{query}", null);
            if (answer == null)
            {
                lastError = LastError;
                return LastErrorCode == 0 ? -1 : LastErrorCode;
            }
            objects = new WObjects();
            foreach (JToken item in answer["data"] as JArray ?? new JArray())
            {
                IWObject wObject = ToWObject(item);
                if (wObject != null)
                    objects.AddItem(wObject);
            }
            totalCount = (int?)answer["total_count"] ?? objects.Count;
            return 0;
        }

        /// <summary>
        /// A document (or email) by its profile, else the folder, workspace or shortcut the
        /// item's wstype names; null for an item of no known kind.
        /// </summary>
        private IWObject ToWObject(JToken item)
        {
            string wstype = (string)item["wstype"];
            IWObject wObject = string.Equals(wstype, "document", StringComparison.OrdinalIgnoreCase)
                || string.Equals(wstype, "email", StringComparison.OrdinalIgnoreCase)
                ? WDocProfileManager.CreateDocumentObjectFromJToken(item.ToString(Formatting.None), RestHostUrl)
                : WDocProfileManager.CreateWObjectFromJToken(item, RestHostUrl);
            if (wObject == null)
                Log.Warn($"an item of unknown kind '{wstype}' was left out");
            else if (string.IsNullOrEmpty(wObject.ServerName))
                wObject.ServerName = UrlUtil.GetRelativeUrl(RestHostUrl, true);
            return wObject;
        }

        private JObject Call(string method, string path, JObject body)
        {
            LastError = string.Empty;
            LastErrorCode = 0;
            try
            {
                var request = new WHttpRequest(method) { AuthToken = Token };
                var json = body == null
                    ? request.Send(RestHostUrl + path)
                    : request.Send(RestHostUrl + path, "application/json", Encoding.UTF8.GetBytes(body.ToString(Formatting.None)));
                return string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                LastErrorCode = response != null ? (int)response.StatusCode : -1;
                LastError = ex.Message;
                if (response != null)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        try { LastError = (string)JObject.Parse(reader.ReadToEnd())["error"]?["message"] ?? LastError; }
                        catch (JsonException) { }
                    }
                }
                Log.Warn($"{method} {path}: {LastErrorCode} {LastError}");
                return null;
            }
        }
    }
}
