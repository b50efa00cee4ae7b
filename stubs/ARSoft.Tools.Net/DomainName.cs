// Stand-in for ARSoft.Tools.Net's DNS client, handing on to DnsClient.NET; written for this project.
// Only the members the client's callers use are here.

using System;

namespace ARSoft.Tools.Net
{
    /// <summary>A DNS name. ToString() gives the fully-qualified form, ending with a dot.</summary>
    public sealed class DomainName
    {
        private readonly string _name;

        private DomainName(string name) => _name = name;

        /// <summary>Parses a name such as "host.example.com" or "host.example.com.".</summary>
        public static DomainName Parse(string s)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            string trimmed = s.Trim();
            if (trimmed.Length == 0 || trimmed.Contains(".."))
                throw new ArgumentException("Not a valid domain name: '" + s + "'", nameof(s));
            return new DomainName(trimmed.EndsWith(".") ? trimmed : trimmed + ".");
        }

        public override string ToString() => _name;
    }
}
