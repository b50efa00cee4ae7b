// A stand-in for the document server that the client talks to, written for this project.
// It serves the JSON API under http://127.0.0.1:N/api from a data folder:
//   DIR/users.txt        one user a line: "userid password Full Name" (then "<e-mail>", optional)
//   DIR/customer.txt     first line: the customer id (default "1")
//   DIR/libraries/<lib>/ one folder per library (documents/, workspaces/, folders/, extensions/)
//   DIR/matters/<user>.txt, DIR/favorites/<user>.txt  the user's lists, one object id a line
//   DIR/capabilities.txt the capabilities of the web application it reports, one name a line
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>The server: start it on a loopback port, stop it (or dispose it) when done.</summary>
    public sealed class Server : IDisposable
    {
        readonly int port;
        readonly string dataFolder;
        readonly string customerId;
        readonly string baseUrl;
        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
        readonly Documents documents = new Documents();
        readonly Extensions extensions;
        readonly Listings listings;
        Thread loop;
        bool running;

        public Server(int port, string dataFolder)
        {
            this.port = port;
            this.dataFolder = Path.GetFullPath(dataFolder);
            baseUrl = "http://127.0.0.1:" + port + "/";
            string customerFile = Path.Combine(this.dataFolder, "customer.txt");
            string first = File.Exists(customerFile) ? File.ReadLines(customerFile).FirstOrDefault()?.Trim() : null;
            customerId = string.IsNullOrEmpty(first) ? "1" : first;
            extensions = new Extensions(baseUrl + "api/v2/customers/" + Uri.EscapeDataString(customerId) + "/libraries/");
            listings = new Listings(this.dataFolder, Libraries);
            listener.Prefixes.Add(baseUrl);
        }

        public void Start()
        {
            lock (sync)
            {
                if (running) return;
                listener.Start();
                running = true;
            }
            loop = new Thread(Listen) { IsBackground = true, Name = "WorkServer" };
            loop.Start();
        }

        public void Stop()
        {
            lock (sync)
            {
                if (!running) return;
                running = false;
                sessions.Clear();
            }
            listener.Close();
            loop?.Join(5000);
        }

        public void Dispose() => Stop();

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { lock (sync) { if (!running) return; } continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var request = new Request(context.Request);
                reply = Route(request);
            }
            catch (ApiException e) { reply = Reply.Error(e.Status, e.Message); }
            catch (Exception e) { reply = Reply.Error(500, e.Message); }

            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception) { /* the client went away */ }
        }

        Reply Route(Request r)
        {
            string[] s = r.Segments;
            if (s.Length == 0 || !Eq(s[0], "api")) throw ApiException.NotFound("unknown path");
            if (s.Length == 1 && r.Method == "GET") return Discovery();
            if (s.Length < 3 || !Eq(s[1], "v2")) throw ApiException.NotFound("unknown path");
            if (s.Length == 4 && Eq(s[2], "session") && Eq(s[3], "login") && r.Method == "POST") return Login(r);

            User user = SignedInUser(r);
            if (s.Length == 3 && Eq(s[2], "session"))
            {
                if (r.Method == "GET") return SessionInfo(user);
                if (r.Method == "DELETE") return Logout(r);
            }
            if (s.Length >= 5 && Eq(s[2], "customers") && !Eq(s[4], "libraries"))
            {
                if (!Eq(s[3], customerId)) throw ApiException.NotFound("unknown customer " + s[3]);
                return listings.Handle(r, user.Id, s.Skip(4).ToArray());
            }
            if (s.Length >= 5 && Eq(s[2], "customers") && Eq(s[4], "libraries"))
            {
                if (!Eq(s[3], customerId)) throw ApiException.NotFound("unknown customer " + s[3]);
                if (s.Length == 5 && r.Method == "GET")
                    return Reply.Json(new JArray(Libraries().Select(l => new JObject { ["id"] = l, ["name"] = l })));
                if (s.Length >= 7)
                {
                    string lib = Libraries().FirstOrDefault(l => Eq(l, s[5]))
                        ?? throw ApiException.NotFound("unknown library " + s[5]);
                    string libFolder = Path.Combine(dataFolder, "libraries", lib);
                    string[] rest = s.Skip(7).ToArray();
                    if (Eq(s[6], "documents")) return documents.Handle(r, user.Id, lib, libFolder, rest);
                    if (Eq(s[6], "extensions")) return extensions.Handle(r, lib, libFolder, rest);
                    if (Eq(s[6], "folders") && rest.Length == 1 && r.Method == "GET") return listings.Folder(lib, rest[0]);
                }
            }
            throw ApiException.NotFound("unknown path");
        }

        /// <summary>
        /// The API versions, and the capabilities of the web application that DIR/capabilities.txt
        /// lists (one name a line, read at each call; none without the file: no web application
        /// is served here).
        /// </summary>
        Reply Discovery()
        {
            string file = Path.Combine(dataFolder, "capabilities.txt");
            var capabilities = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0) : Enumerable.Empty<string>();
            return Reply.Json(new JObject
            {
                ["versions"] = new JArray(new JObject { ["name"] = "v2", ["url"] = baseUrl + "api/v2" }),
                ["product"] = "WorkServer stand-in",
                ["capabilities"] = new JArray(capabilities),
            });
        }

        Reply Login(Request r)
        {
            JObject body = r.JsonBody();
            string userId = body["user_id"]?.Type == JTokenType.String ? (string)body["user_id"] : null;
            string password = body["password"]?.Type == JTokenType.String ? (string)body["password"] : null;
            if (userId == null || password == null) throw ApiException.BadRequest("user_id and password are required");

            User user = ReadUsers().FirstOrDefault(u => Eq(u.Id, userId) && u.Password == password)
                ?? throw ApiException.Unauthorized("wrong user id or password");
            string token = Guid.NewGuid().ToString();
            lock (sync) sessions[token] = user;
            return Reply.Json(new JObject
            {
                ["X-Auth-Token"] = token,
                ["customer_id"] = customerId,
                ["user"] = UserJson(user),
            });
        }

        Reply SessionInfo(User user) => Reply.Json(new JObject
        {
            ["customer_id"] = customerId,
            ["user"] = UserJson(user),
            ["work"] = new JObject { ["libraries"] = new JArray(Libraries().Select(l => new JObject { ["alias"] = l })) },
        });

        Reply Logout(Request r)
        {
            lock (sync) sessions.Remove(r.Header("X-Auth-Token"));
            return Reply.Json(new JObject());
        }

        User SignedInUser(Request r)
        {
            string token = r.Header("X-Auth-Token");
            if (string.IsNullOrEmpty(token)) throw ApiException.Unauthorized("missing X-Auth-Token");
            lock (sync)
            {
                if (sessions.TryGetValue(token, out User user)) return user;
            }
            throw ApiException.Unauthorized("unknown or expired token");
        }

        static JObject UserJson(User u) => new JObject { ["id"] = u.Id, ["full_name"] = u.FullName, ["email"] = u.Email };

        /// <summary>Reads DIR/users.txt anew at each sign-in, so a test may change it.</summary>
        List<User> ReadUsers()
        {
            var users = new List<User>();
            string file = Path.Combine(dataFolder, "users.txt");
            if (!File.Exists(file)) return users;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int first = line.IndexOf(' ');
                if (first <= 0) continue;
                int second = line.IndexOf(' ', first + 1);
                string password = second < 0 ? line.Substring(first + 1) : line.Substring(first + 1, second - first - 1);
                string fullName = second < 0 ? "" : line.Substring(second + 1).Trim(), email = null;
                if (fullName.EndsWith(">") && fullName.LastIndexOf('<') >= 0)
                {
                    email = fullName.Substring(fullName.LastIndexOf('<') + 1).TrimEnd('>');
                    fullName = fullName.Substring(0, fullName.LastIndexOf('<')).Trim();
                }
                users.Add(new User { Id = line.Substring(0, first), Password = password, FullName = fullName, Email = email });
            }
            return users;
        }

        /// <summary>The libraries: the subfolders of DIR/libraries, sorted by name.</summary>
        List<string> Libraries()
        {
            string folder = Path.Combine(dataFolder, "libraries");
            if (!Directory.Exists(folder)) return new List<string>();
            return Directory.GetDirectories(folder).Select(Path.GetFileName)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        internal static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        sealed class User
        {
            public string Id, Password, FullName, Email;
        }
    }

    /// <summary>What the handlers need from a request: method, unescaped path segments, query, headers, body.</summary>
    sealed class Request
    {
        readonly HttpListenerRequest request;
        byte[] body;

        public Request(HttpListenerRequest request)
        {
            this.request = request;
            Method = request.HttpMethod.ToUpperInvariant();
            string raw = request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Unescape).ToArray();
            Query = new List<KeyValuePair<string, string>>();
            if (q < 0) return;
            foreach (string pair in raw.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = Unescape((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                string value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1).Replace('+', ' '));
                Query.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        public string Method { get; }
        public string[] Segments { get; }
        public List<KeyValuePair<string, string>> Query { get; }
        public string ContentType => request.ContentType;
        public string Header(string name) => request.Headers[name];

        public byte[] Body()
        {
            if (body != null) return body;
            using (var memory = new MemoryStream())
            {
                if (request.HasEntityBody) request.InputStream.CopyTo(memory);
                return body = memory.ToArray();
            }
        }

        public JObject JsonBody()
        {
            try { return Json.ParseObject(Encoding.UTF8.GetString(Body())); }
            catch (JsonException) { throw ApiException.BadRequest("the body is not a JSON object"); }
        }

        static string Unescape(string s)
        {
            try { return Uri.UnescapeDataString(s); }
            catch (UriFormatException) { throw ApiException.BadRequest("bad escape in " + s); }
        }
    }

    /// <summary>An answer: status, content type and bytes.</summary>
    sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body;

        public static Reply Json(JToken data) => Wrap("data", data, 200);

        /// <summary>A page of a list, with the count of the whole list when total is given.</summary>
        public static Reply List(JArray page, int? total)
        {
            var answer = new JObject { ["data"] = page };
            if (total != null) answer["total_count"] = total;
            return new Reply { Body = new UTF8Encoding(false).GetBytes(answer.ToString(Formatting.None)) };
        }

        public static Reply Error(int status, string message) =>
            Wrap("error", new JObject { ["code"] = status.ToString(), ["message"] = message }, status);

        public static Reply File(byte[] bytes, string contentType) =>
            new Reply { Body = bytes, ContentType = contentType };

        static Reply Wrap(string key, JToken value, int status) => new Reply
        {
            Status = status,
            Body = new UTF8Encoding(false).GetBytes(new JObject { [key] = value }.ToString(Formatting.None)),
        };
    }

    /// <summary>Thrown by a handler to answer with an error status and message.</summary>
    sealed class ApiException : Exception
    {
        public ApiException(int status, string message) : base(message) { Status = status; }
        public int Status { get; }
        public static ApiException BadRequest(string message) => new ApiException(400, message);
        public static ApiException Unauthorized(string message) => new ApiException(401, message);
        public static ApiException NotFound(string message) => new ApiException(404, message);
    }

    /// <summary>JSON read as written: date-like strings stay strings.</summary>
    static class Json
    {
        public static JObject ParseObject(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read()) throw new JsonReaderException("text after the JSON value");
                return token as JObject ?? throw new JsonReaderException("not a JSON object");
            }
        }

        public static JObject ReadFile(string path) => ParseObject(File.ReadAllText(path, Encoding.UTF8));

        public static void WriteFile(string path, JObject value) =>
            File.WriteAllText(path, value.ToString(Formatting.Indented), new UTF8Encoding(false));
    }
}
