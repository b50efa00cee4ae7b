// A stand-in for the document server that the client talks to, written for this project.
// The signed-in user's lists, across the libraries (or one, by ?library=):
//   GET .../customers/{c}/documents/recent     documents edited in the last ?days= days (0: any time)
//   GET .../customers/{c}/documents/checked-out documents whose profile says the user checked them out
//   GET .../customers/{c}/workspaces/recent     DIR/libraries/<lib>/workspaces/<num>.json, by edit date
//   GET .../customers/{c}/folders/recent        DIR/libraries/<lib>/folders/<num>.json, by edit date
//   GET .../customers/{c}/matters               the workspaces listed in DIR/matters/<user>.txt
//   GET .../customers/{c}/favorites             the objects listed in DIR/favorites/<user>.txt
//   GET .../customers/{c}/libraries/{lib}/folders/{id}  one folder (or workspace) of the library
// Recent lists come newest first by edit_date. Paging: ?limit= (default 500) and ?offset=;
// ?total=true adds total_count; ?type= (repeatable) keeps the documents of those types (their
// "type" or "extension"); ?latest=true keeps the latest version of each document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    sealed class Listings
    {
        static readonly Regex ObjectId = new Regex(@"^([^!]+)!(\d+)(?:\.(\d+))?$");
        static readonly Regex FileName = new Regex(@"^(\d+)\.json$", RegexOptions.IgnoreCase);
        readonly string dataFolder;
        readonly Func<List<string>> libraries;

        public Listings(string dataFolder, Func<List<string>> libraries)
        {
            this.dataFolder = dataFolder;
            this.libraries = libraries;
        }

        /// <summary>Handles the lists; rest is the path after customers/{c}.</summary>
        public Reply Handle(Request r, string user, string[] rest)
        {
            if (r.Method != "GET") throw ApiException.NotFound("unknown path");
            string list = string.Join("/", rest).ToLowerInvariant();
            var q = new Query(r);
            IEnumerable<JObject> found;
            switch (list)
            {
                case "documents/recent":
                    found = Recent(Libraries(q).SelectMany(Documents), q.Days);
                    if (q.Latest)
                        found = found.GroupBy(d => (string)d["database"] + "!" + (long)d["document_number"])
                            .Select(g => g.OrderByDescending(d => (long)d["version"]).First())
                            .OrderByDescending(d => Date(d, "edit_date"));
                    break;
                case "documents/checked-out":
                    found = Libraries(q).SelectMany(Documents)
                        .Where(d => (bool?)d["is_checked_out"] == true && Server.Eq((string)d["in_use_by"], user))
                        .OrderByDescending(d => Date(d, "checkout_date"));
                    break;
                case "workspaces/recent":
                    found = Recent(Libraries(q).SelectMany(l => Containers(l, "workspaces", "workspace")), q.Days);
                    break;
                case "folders/recent":
                    found = Recent(Libraries(q).SelectMany(l => Containers(l, "folders", "folder")), q.Days);
                    break;
                case "matters":
                    found = UserList("matters", user, q).Where(o => (string)o["wstype"] == "workspace");
                    break;
                case "favorites":
                    found = UserList("favorites", user, q);
                    break;
                default:
                    throw ApiException.NotFound("unknown path");
            }
            // The type filter narrows documents only.
            if (q.Types.Count > 0)
                found = found.Where(o => (string)o["wstype"] != "document"
                    || q.Types.Any(t => Server.Eq(t, (string)o["type"]) || Server.Eq(t, (string)o["extension"])));
            List<JObject> all = found.ToList();
            return Reply.List(new JArray(all.Skip(q.Offset).Take(q.Limit)), q.Total ? all.Count : (int?)null);
        }

        /// <summary>The objects edited in the last days days (any time for 0), newest first.</summary>
        static IEnumerable<JObject> Recent(IEnumerable<JObject> objects, int days)
        {
            DateTime since = DateTime.UtcNow.AddDays(-days);
            return objects.Where(o => days == 0 || Date(o, "edit_date") >= since).OrderByDescending(o => Date(o, "edit_date"));
        }

        /// <summary>The library's workspaces or folders, with the server's own fields set.</summary>
        IEnumerable<JObject> Containers(string lib, string subfolder, string wstype)
        {
            string folder = Path.Combine(dataFolder, "libraries", lib, subfolder);
            if (!Directory.Exists(folder)) yield break;
            foreach (string path in Directory.GetFiles(folder, "*.json"))
            {
                Match m = FileName.Match(Path.GetFileName(path));
                if (!m.Success) continue;
                JObject o = Json.ReadFile(path);
                o["id"] = lib + "!" + m.Groups[1].Value;
                o["database"] = lib;
                o["wstype"] = wstype;
                yield return o;
            }
        }

        /// <summary>The folder (else the workspace) of the library with the id; 404 when there is none.</summary>
        public Reply Folder(string lib, string id) => Reply.Json(
            Containers(lib, "folders", "folder").Concat(Containers(lib, "workspaces", "workspace"))
                .FirstOrDefault(c => Server.Eq((string)c["id"], id) || Server.Eq((string)c["id"], lib + "!" + id))
            ?? throw ApiException.NotFound("unknown folder " + id));

        IEnumerable<JObject> Documents(string lib) =>
            WorkServer.Documents.All(lib, Path.Combine(dataFolder, "libraries", lib, "documents"));

        /// <summary>
        /// The objects of DIR/{name}/{user}.txt in their order: "LIB!num.ver" a document version,
        /// "LIB!num" a workspace or else a folder. Ids that name nothing are left out.
        /// </summary>
        IEnumerable<JObject> UserList(string name, string user, Query q)
        {
            string file = Path.Combine(dataFolder, name, user + ".txt");
            if (!File.Exists(file)) yield break;
            List<string> libs = Libraries(q);
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                Match m = ObjectId.Match(line);
                if (!m.Success) continue;
                string lib = libs.FirstOrDefault(l => Server.Eq(l, m.Groups[1].Value));
                if (lib == null) continue;
                JObject o = m.Groups[3].Success
                    ? Documents(lib).FirstOrDefault(d => (string)d["id"] == lib + "!" + m.Groups[2].Value + "." + m.Groups[3].Value)
                    : Containers(lib, "workspaces", "workspace").Concat(Containers(lib, "folders", "folder"))
                        .FirstOrDefault(c => (string)c["id"] == lib + "!" + m.Groups[2].Value);
                if (o != null) yield return o;
            }
        }

        /// <summary>The library of ?library=, else every library.</summary>
        List<string> Libraries(Query q)
        {
            List<string> all = libraries();
            if (string.IsNullOrEmpty(q.Library)) return all;
            string lib = all.FirstOrDefault(l => Server.Eq(l, q.Library)) ?? throw ApiException.NotFound("unknown library " + q.Library);
            return new List<string> { lib };
        }

        /// <summary>The date field, or the earliest date when it is missing or not a date.</summary>
        static DateTime Date(JObject o, string field) =>
            DateTime.TryParse((string)o[field], CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime date) ? date : DateTime.MinValue;

        sealed class Query
        {
            public int Limit = WorkServer.Documents.DefaultLimit, Offset, Days;
            public bool Latest, Total;
            public string Library;
            public readonly List<string> Types = new List<string>();

            public Query(Request r)
            {
                foreach (var p in r.Query)
                {
                    switch (p.Key)
                    {
                        case "limit": Limit = WorkServer.Documents.Number(p); break;
                        case "offset": Offset = WorkServer.Documents.Number(p); break;
                        case "days": Days = WorkServer.Documents.Number(p); break;
                        case "latest": Latest = Server.Eq(p.Value, "true"); break;
                        case "total": Total = Server.Eq(p.Value, "true"); break;
                        case "library": Library = p.Value; break;
                        case "type": Types.Add(p.Value); break;
                    }
                }
            }
        }
    }
}
