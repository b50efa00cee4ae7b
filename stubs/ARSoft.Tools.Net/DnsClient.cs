// Stand-in for ARSoft.Tools.Net's DNS client, handing on to DnsClient.NET; written for this project.
// Only the members the client's callers use are here.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DnsNet = global::DnsClient;

namespace ARSoft.Tools.Net.Dns
{
    /// <summary>DNS record types, valued as on the wire.</summary>
    public enum RecordType
    {
        CName = 5,
    }

    /// <summary>DNS record classes, valued as on the wire.</summary>
    public enum RecordClass
    {
        INet = 1,
    }

    /// <summary>Per-query settings.</summary>
    public class DnsQueryOptions
    {
        public bool IsRecursionDesired { get; set; } = true;
        public bool IsEDnsEnabled { get; set; } = true;
    }

    /// <summary>A record of an answer; records of types not modelled here come as this base type.</summary>
    public class DnsRecordBase
    {
        internal DnsRecordBase() { }
    }

    /// <summary>A CNAME record.</summary>
    public class CNameRecord : DnsRecordBase
    {
        internal CNameRecord(DomainName canonicalName) => CanonicalName = canonicalName;

        public DomainName CanonicalName { get; }
    }

    /// <summary>The answer to a query.</summary>
    public class DnsMessage
    {
        internal DnsMessage(List<DnsRecordBase> answerRecords) => AnswerRecords = answerRecords;

        /// <summary>The answer section; empty (never null) when the name has no such records.</summary>
        public List<DnsRecordBase> AnswerRecords { get; }
    }

    /// <summary>Sends queries to a fixed set of name servers (UDP/TCP port 53).</summary>
    public class DnsClient
    {
        private readonly DnsNet.NameServer[] _servers;
        private readonly TimeSpan _timeout;
        private readonly DnsNet.LookupClient _lookup;

        /// <param name="servers">The name servers to ask.</param>
        /// <param name="queryTimeout">Timeout of each query, in milliseconds.</param>
        public DnsClient(IEnumerable<IPAddress> servers, int queryTimeout)
        {
            if (servers == null)
                throw new ArgumentNullException(nameof(servers));
            _servers = servers.Select(a => new DnsNet.NameServer(a)).ToArray();
            _timeout = TimeSpan.FromMilliseconds(queryTimeout);
            _lookup = new DnsNet.LookupClient(new DnsNet.LookupClientOptions(_servers)
            {
                Timeout = _timeout,
                UseCache = false,
                EnableAuditTrail = false,
                ThrowDnsErrors = false,
            });
        }

        /// <summary>The name servers configured on this machine.</summary>
        public static List<IPAddress> GetLocalConfiguredDnsServers() =>
            DnsNet.NameServer.ResolveNameServers(skipIPv6SiteLocal: true, fallbackToGooglePublicDns: false)
                .Select(ns => IPAddress.Parse(ns.Address))
                .ToList();

        /// <summary>
        /// Asks the name servers for records of a name. A name without such records (or a name
        /// error) gives a message with empty AnswerRecords; no answer at all (timeout, unreachable
        /// servers) gives null.
        /// </summary>
        public DnsMessage Resolve(DomainName name, RecordType recordType, RecordClass recordClass, DnsQueryOptions options = null)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            options = options ?? new DnsQueryOptions();

            var question = new DnsNet.DnsQuestion(name.ToString(), (DnsNet.QueryType)(int)recordType, (DnsNet.QueryClass)(int)recordClass);
            var settings = new DnsNet.DnsQueryAndServerOptions(_servers)
            {
                Timeout = _timeout,
                Recursion = options.IsRecursionDesired,
                // The package sends no EDNS record for a buffer of 512 bytes or less.
                ExtendedDnsBufferSize = options.IsEDnsEnabled ? 4096 : 512,
                UseCache = false,
                EnableAuditTrail = false,
                ThrowDnsErrors = false,
            };

            DnsNet.IDnsQueryResponse response;
            try
            {
                response = _lookup.Query(question, settings);
            }
            catch (DnsNet.DnsResponseException)
            {
                return null;
            }

            var answers = new List<DnsRecordBase>();
            foreach (var record in response.Answers)
            {
                answers.Add(record is DnsNet.Protocol.CNameRecord cname
                    ? new CNameRecord(DomainName.Parse(cname.CanonicalName.Value))
                    : new DnsRecordBase());
            }
            return new DnsMessage(answers);
        }
    }
}
