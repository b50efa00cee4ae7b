// A stand-in for the document server that the client talks to, written for this project.
// Documents: each version is a profile DIR/libraries/<lib>/documents/<docnum>.<version>.json
// (any JSON object), with optional content <docnum>.<version>.bin beside it (not served yet).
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
        const int DefaultLimit = 500;

        /// <summary>Handles GET .../libraries/{lib}/documents/search and .../documents/{docid}.</summary>
        public Reply Handle(Request r, string lib, string libFolder, string[] rest)
        {
            if (r.Method != "GET" || rest.Length != 1) throw ApiException.NotFound("unknown path");
            string folder = Path.Combine(libFolder, "documents");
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
                else filters.Add(p);
            }

            var found = All(lib, folder)
                .Where(d => filters.All(f => Matches(d, f.Key, f.Value)))
                .OrderBy(d => (long)d["document_number"]).ThenBy(d => (long)d["version"])
                .Skip(offset).Take(limit);
            return Reply.Json(new JArray(found));
        }

        static Reply Get(string docId, string lib, string folder)
        {
            Match m = DocId.Match(docId);
            if (!m.Success) throw ApiException.BadRequest("not a document id: " + docId);
            if (m.Groups[1].Success && !Server.Eq(m.Groups[1].Value, lib))
                throw ApiException.NotFound("document " + docId + " is not in library " + lib);
            long number = long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            long version = long.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

            JObject doc = All(lib, folder).FirstOrDefault(d => (long)d["document_number"] == number && (long)d["version"] == version)
                ?? throw ApiException.NotFound("unknown document " + docId);
            return Reply.Json(doc);
        }

        /// <summary>Every profile of the library, with the server's own fields set.</summary>
        static IEnumerable<JObject> All(string lib, string folder)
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

        static int Number(KeyValuePair<string, string> p)
        {
            if (!int.TryParse(p.Value, NumberStyles.None, CultureInfo.InvariantCulture, out int n))
                throw ApiException.BadRequest(p.Key + " must be a whole number, not '" + p.Value + "'");
            return n;
        }
    }
}
