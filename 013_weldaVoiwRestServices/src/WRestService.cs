using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwRestServices
{
    /// <summary>
    /// The session with a server's REST API: login, session check and logout, with the last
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

        public string CustomerID { get; private set; }

        public string Token { get; private set; }

        public string LastError { get; private set; }

        public int LastErrorCode { get; private set; }

        /// <summary>
        /// True when the server answers at its API root.
        /// </summary>
        public bool Ping() => Call("GET", "", null) != null;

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
