// A stand-in for the document server that the client talks to, written for this project.
// A small multipart/form-data parser (RFC 7578 / RFC 2046), working on bytes so that binary parts stay intact.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WorkServer
{
    static class Multipart
    {
        static readonly byte[] Dashes = Encoding.ASCII.GetBytes("--");
        static readonly byte[] CrLf = Encoding.ASCII.GetBytes("\r\n");

        public sealed class Part
        {
            public string Name, FileName, ContentType;
            public byte[] Data;
        }

        /// <summary>Splits a multipart/form-data body into its parts; throws a 400 when it is malformed.</summary>
        public static List<Part> Parse(byte[] body, string contentType)
        {
            if (contentType == null || !contentType.TrimStart().ToLowerInvariant().StartsWith("multipart/form-data"))
                throw ApiException.BadRequest("expected a multipart/form-data body");
            string boundary = Parameter(contentType, "boundary");
            if (string.IsNullOrEmpty(boundary)) throw ApiException.BadRequest("the Content-Type has no boundary");

            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headersEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            // The first delimiter starts the body or follows a preamble and CRLF.
            int pos = 0;
            if (!StartsAt(body, 0, delimiter))
            {
                int found = IndexOf(body, nextDelimiter, 0);
                if (found < 0) throw Malformed();
                pos = found + 2;
            }

            var parts = new List<Part>();
            while (true)
            {
                pos += delimiter.Length;
                if (StartsAt(body, pos, Dashes)) return parts; // the closing delimiter
                while (pos < body.Length && (body[pos] == ' ' || body[pos] == '\t')) pos++;
                if (!StartsAt(body, pos, CrLf)) throw Malformed();
                pos += 2;

                // Headers up to an empty line (a part may have none), then the content up to CRLF--boundary.
                int contentStart;
                string headers;
                if (StartsAt(body, pos, CrLf))
                {
                    headers = "";
                    contentStart = pos + 2;
                }
                else
                {
                    int end = IndexOf(body, headersEnd, pos);
                    if (end < 0) throw Malformed();
                    headers = Encoding.UTF8.GetString(body, pos, end - pos);
                    contentStart = end + 4;
                }
                int contentEnd = IndexOf(body, nextDelimiter, contentStart);
                if (contentEnd < 0) throw Malformed();

                var part = new Part { Data = new byte[contentEnd - contentStart] };
                System.Array.Copy(body, contentStart, part.Data, 0, part.Data.Length);
                foreach (string line in headers.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0) continue;
                    string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                    string value = line.Substring(colon + 1).Trim();
                    if (name == "content-disposition")
                    {
                        part.Name = Parameter(value, "name");
                        part.FileName = Parameter(value, "filename");
                    }
                    else if (name == "content-type") part.ContentType = value;
                }
                parts.Add(part);
                pos = contentEnd + 2;
            }
        }

        /// <summary>A parameter of a header value, such as boundary=... or name="...".</summary>
        static string Parameter(string header, string name)
        {
            var m = Regex.Match(header, @"(?:^|;)\s*" + Regex.Escape(name) + @"\s*=\s*(?:""((?:[^""\\]|\\.)*)""|([^;\s]*))",
                RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return m.Groups[1].Success ? Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1") : m.Groups[2].Value;
        }

        static ApiException Malformed() => ApiException.BadRequest("malformed multipart/form-data body");

        static bool StartsAt(byte[] data, int at, byte[] what)
        {
            if (at < 0 || at + what.Length > data.Length) return false;
            for (int i = 0; i < what.Length; i++)
                if (data[at + i] != what[i]) return false;
            return true;
        }

        static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i + what.Length <= data.Length; i++)
                if (StartsAt(data, i, what)) return i;
            return -1;
        }
    }
}
