/*
 * Runs a document search in one library. The constructor builds the route from the library id. Get
 * sends the route with the base class's Query and returns the matched document profiles found
 * under "data", logging the time taken.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    public class WRestDocumentsSearch : WRestApiBase
    {
        private const String OPERATION = "libraries/{0}/documents/search";

        public WRestDocumentsSearch(String library)
        {
            // For example, library "lib1" gives "libraries/lib1/documents/search".
            Operation = String.Format(OPERATION, library);
        }


        // ================================ Interface Methods ========================
        #region GET: /v2/customers/{customer_id}/libraries/{library_id}/documents/search

        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestContracts.DocProfile[] Items { get; protected set; }
        }

        private String Operation { get; set; }

        public GetData Get()
        {
            weldaVo.Utilities.Log.TraceEnter();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            var data = this.Get<GetData>(Operation, Query);
            stopwatch.Stop();
            Log.Debug($"performance: {stopwatch.ElapsedMilliseconds} ms");
            // The null-conditional chain logs an empty count, without throwing, when the reply or
            // its Items is null.
            weldaVo.Utilities.Log.TraceExit($"count: {data?.Items?.Length}");

            return data;
        }
        #endregion

    }
}
