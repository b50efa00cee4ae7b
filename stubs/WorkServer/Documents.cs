// A stand-in for the document server that the client talks to, written for this project.
// Documents: each version is a profile DIR/libraries/<lib>/documents/<docnum>.<version>.json
// (any JSON object), with optional content <docnum>.<version>.bin beside it (not served yet), and
// its history <docnum>.<version>.history.json (a JSON array of entries, oldest first). A profile
// checked out carries is_checked_out, in_use_by and the checkout_* fields, which unlocking removes.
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
        /// .../documents/{docid}/history, GET .../documents/{docid}/checkout and DELETE
        /// .../documents/{docid}/lock.
        /// </summary>
        public Reply Handle(Request r, string user, string lib, string libFolder, string[] rest)
        {
            string folder = Path.Combine(libFolder, "documents");
            if (rest.Length == 2 && Server.Eq(rest[1], "history"))
            {
                if (r.Method == "GET") return History(rest[0], lib, folder);
                if (r.Method == "POST") return AddHistory(r, user, rest[0], lib, folder);
            }
            if (rest.Length == 2 && Server.Eq(rest[1], "checkout") && r.Method == "GET") return Checkout(rest[0], lib, folder);
            if (rest.Length == 2 && Server.Eq(rest[1], "lock") && r.Method == "DELETE") return Unlock(rest[0], lib, folder);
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

        static readonly string[] CheckoutFields = { "checkout_path", "checkout_location", "checkout_comment", "checkout_date", "checkout_due_date" };

        /// <summary>The version's checkout fields (none when it is not checked out).</summary>
        static Reply Checkout(string docId, string lib, string folder)
        {
            JObject doc = Find(docId, lib, folder);
            var info = new JObject();
            foreach (string field in CheckoutFields)
                if (doc[field] != null) info[field] = doc[field];
            return Reply.Json(info);
        }

        /// <summary>Releases the version's checkout: its checkout fields leave the profile file.</summary>
        Reply Unlock(string docId, string lib, string folder)
        {
            JObject doc = Find(docId, lib, folder);
            string path = Path.Combine(folder, (long)doc["document_number"] + "." + (long)doc["version"] + ".json");
            lock (sync)
            {
                JObject profile = Json.ReadFile(path);
                foreach (string field in CheckoutFields.Concat(new[] { "is_checked_out", "in_use_by" }))
                    profile.Remove(field);
                Json.WriteFile(path, profile);
            }
            return Reply.Json(Find(docId, lib, folder));
        }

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

        /// <summary>Every profile of the library, with the server's own fields set.</summary>
        internal static IEnumerable<JObject> All(string lib, string folder)
        {
            if (!Directory.Exists(folder)) yield break;
            foreach (string path in Directory.GetFiles(folder, "*.json"))
            {
                Match m = FileName.Match(Path.GetFileName(path));
                if (!m.Success) continue;
                long number = long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                long version = long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                JObject doc = Json.ReadFile(path);
                doc["id"] = lib + "!" + number + "." + version;
                doc["database"] = lib;
                doc["document_number"] = number;
                doc["version"] = version;
                doc["wstype"] = "document";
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
