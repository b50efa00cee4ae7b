// A stand-in for the document server that the client talks to, written for this project.
// Documents: each version is a profile DIR/libraries/<lib>/documents/<docnum>.<version>.json
// (any JSON object), with its content <docnum>.<version>.bin beside it (hash and size are
// reported from it), and its history <docnum>.<version>.history.json (a JSON array of entries,
// oldest first). A checkout (lock) is kept in the profile: is_checked_out, in_use_by,
// checkout_path, checkout_location, checkout_date.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    sealed class Documents
    {
        static readonly Regex FileName = new Regex(@"^(\d+)\.(\d+)\.json$", RegexOptions.IgnoreCase);
        static readonly Regex DocId = new Regex(@"^(?:([^!]+)!)?(\d+)\.(\d+)$");
        internal const int DefaultLimit = 500;
        readonly object sync = new object();

        /// <summary>
        /// Handles GET .../libraries/{lib}/documents/search, .../documents/{docid}, GET and POST
        /// .../documents/{docid}/history, GET .../documents/{docid}/download (the content), POST
        /// and DELETE .../documents/{docid}/lock (check out and release), POST
        /// .../documents/{docid}/versions (a new version from a multipart "json" profile and "file"),
        /// POST .../documents (a new document, the same way), POST .../documents/{docid}/checkin
        /// (the version's file replaced), POST .../documents/virtual and .../{docid}/virtual (the id
        /// of a new document or version, kept) and POST .../documents/{docid}/related.
        /// </summary>
        public Reply Handle(Request r, string user, string lib, string libFolder, string[] rest)
        {
            string folder = Path.Combine(libFolder, "documents");
            if (r.Method == "POST")
            {
                if (rest.Length == 0) return NewDocument(r, user, lib, folder);
                if (rest.Length == 1 && Server.Eq(rest[0], "virtual")) return ReserveDocument(lib, folder);
                if (rest.Length == 2 && Server.Eq(rest[1], "virtual")) return ReserveVersion(rest[0], lib, folder);
                if (rest.Length == 2 && Server.Eq(rest[1], "checkin")) return Checkin(r, user, rest[0], lib, folder);
                if (rest.Length == 2 && Server.Eq(rest[1], "related")) return Relate(r, rest[0], lib, folder);
            }
            if (rest.Length == 2 && Server.Eq(rest[1], "history"))
            {
                if (r.Method == "GET") return History(rest[0], lib, folder);
                if (r.Method == "POST") return AddHistory(r, user, rest[0], lib, folder);
            }
            if (rest.Length == 2 && Server.Eq(rest[1], "download") && r.Method == "GET")
            {
                string content = ContentPath(Find(rest[0], lib, folder), folder);
                if (!File.Exists(content)) throw ApiException.NotFound("document " + rest[0] + " has no content");
                return Reply.File(File.ReadAllBytes(content), "application/octet-stream");
            }
            if (rest.Length == 2 && Server.Eq(rest[1], "lock") && (r.Method == "POST" || r.Method == "DELETE"))
                return Lock(r, user, rest[0], lib, folder);
            if (rest.Length == 2 && Server.Eq(rest[1], "versions") && r.Method == "POST")
                return NewVersion(r, user, rest[0], lib, folder);
            if (r.Method != "GET" || rest.Length != 1) throw ApiException.NotFound("unknown path");
            return Server.Eq(rest[0], "search") ? Search(r, lib, folder) : Get(rest[0], lib, folder);
        }

        static Reply Search(Request r, string lib, string folder)
        {
            int limit = DefaultLimit, offset = 0;
            var filters = new List<KeyValuePair<string, string>>();
            foreach (var p in r.Query)
            {
                if (p.Key == "limit") limit = Number(p);
                else if (p.Key == "offset") offset = Number(p);
                // The search names the comment field "comments"; profiles keep it as "comment".
                else filters.Add(p.Key == "comments" ? new KeyValuePair<string, string>("comment", p.Value) : p);
            }

            var found = All(lib, folder)
                .Where(d => filters.All(f => Matches(d, f.Key, f.Value)))
                .OrderBy(d => (long)d["document_number"]).ThenBy(d => (long)d["version"])
                .Skip(offset).Take(limit);
            return Reply.Json(new JArray(found));
        }

        static Reply Get(string docId, string lib, string folder) => Reply.Json(Find(docId, lib, folder));

        /// <summary>The document version's history, oldest entry first; empty when it has none.</summary>
        Reply History(string docId, string lib, string folder)
        {
            string path = HistoryPath(Find(docId, lib, folder), folder);
            lock (sync) return Reply.Json(ReadHistory(path));
        }

        /// <summary>Adds the posted entry to the version's history, with who and when.</summary>
        Reply AddHistory(Request r, string user, string docId, string lib, string folder)
        {
            string path = HistoryPath(Find(docId, lib, folder), folder);
            JObject entry = r.JsonBody();
            if (entry["activity_code"] == null) throw ApiException.BadRequest("activity_code is required");
            entry["user"] = user;
            entry["activity_date"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            lock (sync)
            {
                JArray history = ReadHistory(path);
                history.Add(entry);
                File.WriteAllText(path, history.ToString(Formatting.Indented), new System.Text.UTF8Encoding(false));
            }
            return Reply.Json(entry);
        }

        /// <summary>
        /// Checks the version out to the user (POST, with checkout_path, checkout_location and
        /// comments in the body) or releases it (DELETE); 409 when another user holds it.
        /// </summary>
        Reply Lock(Request r, string user, string docId, string lib, string folder)
        {
            lock (sync)
            {
                JObject doc = Find(docId, lib, folder);
                string holder = (bool?)doc["is_checked_out"] == true ? (string)doc["in_use_by"] : null;
                if (holder != null && !Server.Eq(holder, user))
                    throw new ApiException(409, "document " + docId + " is checked out by " + holder);
                string path = ProfilePath(doc, folder);
                JObject profile = Json.ReadFile(path);
                if (r.Method == "POST")
                {
                    JObject body = r.JsonBody();
                    profile["is_checked_out"] = true;
                    profile["in_use_by"] = user;
                    profile["checkout_path"] = body["checkout_path"];
                    profile["checkout_location"] = body["checkout_location"];
                    profile["checkout_comments"] = body["comments"];
                    profile["checkout_due_date"] = body["checkout_due_date"];
                    profile["checkout_date"] = Now();
                }
                else
                {
                    foreach (string field in CheckoutFields)
                        profile.Remove(field);
                }
                Json.WriteFile(path, profile);
                return Reply.Json(Find(docId, lib, folder));
            }
        }

        /// <summary>
        /// Adds the next version of the document with the posted file and profile fields ("json"
        /// part: the version's profile changes); the version posted from is released unless
        /// keep_locked is set, when the new version is checked out instead.
        /// </summary>
        Reply NewVersion(Request r, string user, string docId, string lib, string folder)
        {
            var (file, changes) = Parts(r);
            lock (sync)
            {
                JObject doc = Find(docId, lib, folder);
                string holder = (bool?)doc["is_checked_out"] == true ? (string)doc["in_use_by"] : null;
                if (holder != null && !Server.Eq(holder, user))
                    throw new ApiException(409, "document " + docId + " is checked out by " + holder);
                long number = (long)doc["document_number"];
                long version = All(lib, folder).Where(d => (long)d["document_number"] == number).Max(d => (long)d["version"]) + 1;
                JObject profile = Json.ReadFile(ProfilePath(doc, folder));
                foreach (string field in CheckoutFields)
                    profile.Remove(field);
                Apply(profile, changes, doc, user);
                string stem = Path.Combine(folder, number + "." + version);
                File.WriteAllBytes(stem + ".bin", file);
                Json.WriteFile(stem + ".json", profile);
                if (holder != null)
                {
                    JObject old = Json.ReadFile(ProfilePath(doc, folder));
                    foreach (string field in CheckoutFields)
                        old.Remove(field);
                    Json.WriteFile(ProfilePath(doc, folder), old);
                }
                return Reply.Json(Find(lib + "!" + number + "." + version, lib, folder));
            }
        }

        static readonly string[] CheckoutFields = { "is_checked_out", "in_use_by", "checkout_path", "checkout_location", "checkout_comments", "checkout_date", "checkout_due_date" };

        /// <summary>
        /// The posted profile changes (all but keep_locked and the checkout's fields), the edit
        /// dates and the user; with keep_locked the version is checked out to the user, at the
        /// posted checkout path and location or else the old version's.
        /// </summary>
        static void Apply(JObject profile, JObject changes, JObject old, string user)
        {
            foreach (var change in changes.Properties().Where(p => p.Name != "keep_locked" && p.Name != "id" && !CheckoutFields.Contains(p.Name)))
                profile[change.Name] = change.Value;
            profile["edit_date"] = profile["file_edit_date"] = Now();
            profile["last_user"] = user;
            if ((bool?)changes["keep_locked"] == true)
            {
                profile["is_checked_out"] = true;
                profile["in_use_by"] = user;
                profile["checkout_path"] = changes["checkout_path"] ?? old?["checkout_path"];
                profile["checkout_location"] = changes["checkout_location"] ?? old?["checkout_location"];
                profile["checkout_date"] = Now();
            }
        }

        static (byte[] file, JObject json) Parts(Request r)
        {
            var parts = Multipart.Parse(r.Body(), r.ContentType);
            byte[] file = parts.FirstOrDefault(p => p.Name == "file")?.Data ?? throw ApiException.BadRequest("a file part is required");
            var jsonPart = parts.FirstOrDefault(p => p.Name == "json");
            return (file, jsonPart == null ? new JObject() : Json.ParseObject(System.Text.Encoding.UTF8.GetString(jsonPart.Data)));
        }

        /// <summary>
        /// Files the posted file as version 1 of a new document: the number the posted id kept
        /// (see ReserveDocument), else the next one; its profile the posted one, in the workspace
        /// of its folder (parent_id) when it names none.
        /// </summary>
        Reply NewDocument(Request r, string user, string lib, string folder)
        {
            var (file, changes) = Parts(r);
            if (string.IsNullOrEmpty((string)changes["name"])) throw ApiException.BadRequest("the new document needs a name");
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                Match m = DocId.Match((string)changes["id"] ?? "");
                long number = m.Success && File.Exists(Path.Combine(folder, m.Groups[2].Value + ".reserved"))
                    ? long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : NextNumber(folder);
                var profile = new JObject { ["author"] = user, ["operator"] = user, ["create_date"] = Now() };
                Apply(profile, changes, null, user);
                Match parent = DocId.Match(((string)changes["parent_id"] ?? "") + ".0");
                string parentPath = Path.Combine(Path.GetDirectoryName(folder), "folders", parent.Groups[2].Value + ".json");
                if (parent.Success && profile["workspace_id"]?.Type != JTokenType.String && File.Exists(parentPath))
                {
                    JObject parentFolder = Json.ReadFile(parentPath);
                    profile["workspace_id"] = parentFolder["workspace_id"];
                    profile["workspace_name"] = parentFolder["workspace_name"];
                }
                File.WriteAllBytes(Path.Combine(folder, number + ".1.bin"), file);
                Json.WriteFile(Path.Combine(folder, number + ".1.json"), profile);
                File.Delete(Path.Combine(folder, number + ".reserved"));
                return Reply.Json(Find(lib + "!" + number + ".1", lib, folder));
            }
        }

        /// <summary>Keeps the next document number (DIR/.../documents/&lt;num&gt;.reserved) for a new document.</summary>
        Reply ReserveDocument(string lib, string folder)
        {
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                long number = NextNumber(folder);
                File.WriteAllText(Path.Combine(folder, number + ".reserved"), Now());
                return Reply.Json(new JObject { ["id"] = lib + "!" + number + ".1" });
            }
        }

        /// <summary>The id the document's next version will have.</summary>
        Reply ReserveVersion(string docId, string lib, string folder)
        {
            long number = (long)Find(docId, lib, folder)["document_number"];
            long version = All(lib, folder).Where(d => (long)d["document_number"] == number).Max(d => (long)d["version"]) + 1;
            return Reply.Json(new JObject { ["id"] = lib + "!" + number + "." + version });
        }

        static long NextNumber(string folder) =>
            Directory.GetFiles(folder).Select(f => Path.GetFileName(f).Split('.')[0])
                .Select(n => long.TryParse(n, NumberStyles.None, CultureInfo.InvariantCulture, out long v) ? v : 0)
                .DefaultIfEmpty(0).Max() + 1;

        /// <summary>
        /// Replaces the version's file with the posted one and takes the posted profile changes;
        /// the checkout is released unless keep_locked; 409 when another user holds it.
        /// </summary>
        Reply Checkin(Request r, string user, string docId, string lib, string folder)
        {
            var (file, changes) = Parts(r);
            lock (sync)
            {
                JObject doc = Find(docId, lib, folder);
                string holder = (bool?)doc["is_checked_out"] == true ? (string)doc["in_use_by"] : null;
                if (holder != null && !Server.Eq(holder, user))
                    throw new ApiException(409, "document " + docId + " is checked out by " + holder);
                string path = ProfilePath(doc, folder);
                JObject profile = Json.ReadFile(path);
                bool keep = (bool?)changes["keep_locked"] == true;
                if (!keep)
                    foreach (string field in CheckoutFields)
                        profile.Remove(field);
                else if (holder != null)
                    changes.Remove("keep_locked");
                Apply(profile, changes, doc, user);
                File.WriteAllBytes(ContentPath(doc, folder), file);
                Json.WriteFile(path, profile);
                return Reply.Json(Find(docId, lib, folder));
            }
        }

        /// <summary>Adds the posted document id to the version's "related" list.</summary>
        Reply Relate(Request r, string docId, string lib, string folder)
        {
            JObject body = r.JsonBody();
            string related = (string)body["id"] ?? throw ApiException.BadRequest("id is required");
            lock (sync)
            {
                JObject doc = Find(docId, lib, folder);
                Find(related, lib, folder);
                string path = ProfilePath(doc, folder);
                JObject profile = Json.ReadFile(path);
                JArray list = profile["related"] as JArray ?? new JArray();
                if (!list.Any(t => (string)t["id"] == related))
                    list.Add(new JObject { ["id"] = related, ["relation"] = body["relation"] });
                profile["related"] = list;
                Json.WriteFile(path, profile);
                return Reply.Json(Find(docId, lib, folder));
            }
        }

        static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        static string ProfilePath(JObject doc, string folder) =>
            Path.Combine(folder, (long)doc["document_number"] + "." + (long)doc["version"] + ".json");

        static string ContentPath(JObject doc, string folder) =>
            Path.Combine(folder, (long)doc["document_number"] + "." + (long)doc["version"] + ".bin");

        static string HistoryPath(JObject doc, string folder) =>
            Path.Combine(folder, (long)doc["document_number"] + "." + (long)doc["version"] + ".history.json");

        static JArray ReadHistory(string path)
        {
            if (!File.Exists(path)) return new JArray();
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
                return JArray.Load(reader);
        }

        /// <summary>The version the id names ("lib!num.ver" or "num.ver"); 404 when there is none.</summary>
        static JObject Find(string docId, string lib, string folder)
        {
            Match m = DocId.Match(docId);
            if (!m.Success) throw ApiException.BadRequest("not a document id: " + docId);
            if (m.Groups[1].Success && !Server.Eq(m.Groups[1].Value, lib))
                throw ApiException.NotFound("document " + docId + " is not in library " + lib);
            long number = long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            long version = long.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

            return All(lib, folder).FirstOrDefault(d => (long)d["document_number"] == number && (long)d["version"] == version)
                ?? throw ApiException.NotFound("unknown document " + docId);
        }

        /// <summary>
        /// Every profile of the library, with the server's own fields set: its id, the latest
        /// version of its document, and the hash (SHA-256) and size of its content.
        /// </summary>
        internal static IEnumerable<JObject> All(string lib, string folder)
        {
            if (!Directory.Exists(folder)) yield break;
            var versions = new List<KeyValuePair<long, long>>();
            foreach (string path in Directory.GetFiles(folder, "*.json"))
            {
                Match m = FileName.Match(Path.GetFileName(path));
                if (m.Success)
                    versions.Add(new KeyValuePair<long, long>(long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)));
            }
            foreach (var v in versions)
            {
                long number = v.Key, version = v.Value;
                long latest = versions.Where(o => o.Key == number).Max(o => o.Value);
                string stem = Path.Combine(folder, number + "." + version);
                JObject doc = Json.ReadFile(stem + ".json");
                doc["id"] = lib + "!" + number + "." + version;
                doc["database"] = lib;
                doc["document_number"] = number;
                doc["version"] = version;
                doc["wstype"] = "document";
                doc["is_latest"] = latest == version;
                doc["latest"] = lib + "!" + number + "." + latest;
                if (File.Exists(stem + ".bin"))
                {
                    using (var sha = System.Security.Cryptography.SHA256.Create())
                        doc["hash"] = string.Concat(sha.ComputeHash(File.ReadAllBytes(stem + ".bin")).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
                    doc["size"] = new FileInfo(stem + ".bin").Length;
                }
                yield return doc;
            }
        }

        /// <summary>The field exists and its text contains the value, ignoring case.</summary>
        static bool Matches(JObject doc, string field, string value)
        {
            JToken token = doc[field];
            if (token == null) return false;
            string text = token is JValue v
                ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) ?? ""
                : token.ToString(Formatting.None);
            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static int Number(KeyValuePair<string, string> p)
        {
            if (!int.TryParse(p.Value, NumberStyles.None, CultureInfo.InvariantCulture, out int n))
                throw ApiException.BadRequest(p.Key + " must be a whole number, not '" + p.Value + "'");
            return n;
        }
    }
}
