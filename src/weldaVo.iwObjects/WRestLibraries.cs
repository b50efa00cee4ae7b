using System;
using System.Runtime.Serialization;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Lists the libraries of the customer.
    /// </summary>
    public class WRestLibraries : WRestApiBase
    {
        private const String OPERATION = "libraries";

        #region GET: /v2/customers/{customer_id}/libraries

        [DataContract]
        public class Library
        {
            [DataMember(Name = "id")]
            public string Id { get; protected set; }

            [DataMember(Name = "name")]
            public string Name { get; protected set; }
        }

        [DataContract]
        public class GetData
        {
            /// <summary>
            /// The libraries; null if the response has no "data" key.
            /// </summary>
            [DataMember(Name = "data")]
            public Library[] Items { get; protected set; }
        }

        public GetData Get()
        {
            Log.TraceEnter();
            var data = this.Get<GetData>(OPERATION, null);
            // The count is blank in the trace when the response or its "data" key is missing, and
            // the caller gets that null back.
            Log.TraceExit($"count: {data?.Items?.Length}");
            return data;
        }
        #endregion
    }
}
