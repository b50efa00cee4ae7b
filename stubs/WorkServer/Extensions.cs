// A stand-in for the document server that the client talks to, written for this project.
// Add-in packages (extensions), per library: DIR/libraries/<lib>/extensions/<id>.json (the profile)
// and <id>.zip (the package).
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    sealed class Extensions
    {
        static readonly Regex SafeId = new Regex(@"^[A-Za-z0-9_-][A-Za-z0-9._-]*$");
        readonly string librariesUrl; // http://127.0.0.1:N/api/v2/customers/{c}/libraries/
        readonly object sync = new object();

        public Extensions(string librariesUrl) { this.librariesUrl = librariesUrl; }

        /// <summary>Handles .../libraries/{lib}/extensions[/{id}[/file]].</summary>
        public Reply Handle(Request r, string lib, string libFolder, string[] rest)
        {
            string folder = Path.Combine(libFolder, "extensions");
            if (rest.Length == 0 && r.Method == "GET") return List(lib, folder);
            if (rest.Length == 0 || rest.Length > 2) throw ApiException.NotFound("unknown path");

            string id = rest[0];
            if (!SafeId.IsMatch(id)) throw ApiException.BadRequest("not an extension id: " + id);
            string profilePath = Path.Combine(folder, id + ".json");
            string zipPath = Path.Combine(folder, id + ".zip");

            if (rest.Length == 1 && r.Method == "GET")
            {
                lock (sync)
                {
                    if (!File.Exists(profilePath)) throw ApiException.NotFound("unknown extension " + id);
                    return Reply.Json(WithUrl(Json.ReadFile(profilePath), lib, id));
                }
            }
            if (rest.Length == 1 && r.Method == "PUT") return Upload(r, lib, folder, id, profilePath, zipPath);
            if (rest.Length == 2 && Server.Eq(rest[1], "file") && r.Method == "GET")
            {
                lock (sync)
                {
                    if (!File.Exists(profilePath) || !File.Exists(zipPath)) throw ApiException.NotFound("no package for extension " + id);
                    return Reply.File(File.ReadAllBytes(zipPath), "application/zip");
                }
            }
            throw ApiException.NotFound("unknown path");
        }

        Reply List(string lib, string folder)
        {
            var list = new JArray();
            lock (sync)
            {
                if (Directory.Exists(folder))
                {
                    foreach (string path in Directory.GetFiles(folder, "*.json").OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
                    {
                        string id = Path.GetFileNameWithoutExtension(path);
                        if (SafeId.IsMatch(id)) list.Add(WithUrl(Json.ReadFile(path), lib, id));
                    }
                }
            }
            return Reply.Json(list);
        }

        /// <summary>PUT: part "json" = {"doc_profile":{"size":n,"type":"ZIP"},"status":"..."}, part "file" = the ZIP.</summary>
        Reply Upload(Request r, string lib, string folder, string id, string profilePath, string zipPath)
        {
            var parts = Multipart.Parse(r.Body(), r.ContentType);
            Multipart.Part jsonPart = parts.FirstOrDefault(p => p.Name == "json") ?? throw ApiException.BadRequest("missing part 'json'");
            Multipart.Part filePart = parts.FirstOrDefault(p => p.Name == "file") ?? throw ApiException.BadRequest("missing part 'file'");

            JObject request;
            try { request = Json.ParseObject(Encoding.UTF8.GetString(jsonPart.Data)); }
            catch (JsonException) { throw ApiException.BadRequest("part 'json' is not a JSON object"); }
            JToken size = request["doc_profile"]?["size"];
            if (size == null || size.Type != JTokenType.Integer) throw ApiException.BadRequest("doc_profile.size must be a whole number");

            byte[] zip = filePart.Data;
            if (zip.Length < 2 || zip[0] != 'P' || zip[1] != 'K') throw ApiException.BadRequest("the file is not a ZIP package");
            if ((long)size != zip.Length)
                throw ApiException.BadRequest("doc_profile.size is " + (long)size + " but the file has " + zip.Length + " bytes");

            lock (sync)
            {
                JObject old = File.Exists(profilePath) ? Json.ReadFile(profilePath) : new JObject();
                var profile = new JObject
                {
                    ["app-extensions-id"] = id,
                    ["name"] = Text(old, "name") ?? id,
                    ["publisher"] = Text(old, "publisher") ?? "",
                    ["organization"] = Text(old, "organization") ?? "",
                    ["website"] = Text(old, "website") ?? "",
                    ["version"] = (old["version"]?.Type == JTokenType.Integer ? (long)old["version"] : 0) + 1,
                    ["type"] = "ZIP",
                    ["scope"] = "library",
                    ["status "] = Text(request, "status") ?? Text(old, "status ") ?? "enabled",
                    ["last_file_updated_date"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"),
                    ["download_url"] = Url(lib, id),
                };
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(zipPath, zip);
                Json.WriteFile(profilePath, profile);
                return Reply.Json(profile);
            }
        }

        JObject WithUrl(JObject profile, string lib, string id)
        {
            profile["download_url"] = Url(lib, id);
            return profile;
        }

        string Url(string lib, string id) => librariesUrl + Uri.EscapeDataString(lib) + "/extensions/" + id + "/file";

        static string Text(JObject o, string key) => o[key]?.Type == JTokenType.String ? (string)o[key] : null;
    }
}
