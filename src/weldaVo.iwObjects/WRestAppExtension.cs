/*
 * A REST client for one app extension in a library. The constructor fixes the relative route once.
 * Get reads the extension's details. Put uploads a ZIP file as the extension's content and returns
 * the details from the reply. Download saves a file from an absolute URL. Get and Put both log
 * their elapsed milliseconds between trace enter and exit.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    public class WRestAppExtension : WRestApiBase
    {
        /// <summary>
        /// For library "lib1" and appId "ext7", the format gives "libraries/lib1/extensions/ext7".
        /// </summary>
        private const String OPERATION = "libraries/{0}/extensions/{1}";

        public WRestAppExtension(String library, String appId)
        {
            Operation = String.Format(OPERATION, library, appId);
        }

        // ================================ Interface Methods ========================
        #region GET: /v2/customers/{customer_id}/libraries/{library_id}/extensions/{appextension_id}
        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestContracts.AppExtentionDetails Item { get; protected set; }
        }

        private String Operation { get; set; }

        public GetData Get()
        {
            weldaVo.Utilities.Log.TraceEnter();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Query comes from the base class and goes out with the route. The reply's "data"
            // member becomes Item.
            var data = this.Get<GetData>(Operation, Query);
            stopwatch.Stop();
            Log.Debug($"performance: {stopwatch.ElapsedMilliseconds} ms");
            weldaVo.Utilities.Log.TraceExit();

            return data;
        }
        #endregion

        #region PUT: /v2/customers/{customer_id}/libraries/{library_id}/extensions/{appextension_id}/file/uploads
        [DataContract]
        public class PutData
        {
            [DataMember(Name = "doc_profile")]
            public WRestPostContracts.DocProfile DocProfile { get; set; }

            /// <summary>
            /// Left out of the body when null. Put always sets it to "enabled".
            /// </summary>
            [DataMember(Name = "status", EmitDefaultValue = false)]
            public String Status { get; set; }
        }

        /// <summary>
        /// The body declares the file's byte length, read from disk and cast to int, plus type ZIP.
        /// Upload then sends it with the file as a PUT and reads the reply as GetData.
        /// </summary>
        public GetData Put(String uploadFilePath)
        {
            weldaVo.Utilities.Log.TraceEnter();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // docprofile is similar to document upload new version here
            var request = new PutData
            {
                Status = "enabled",
                DocProfile = new WRestPostContracts.DocProfile() 
                { 
                    Size = (int)IWorkFileInfo.CreateInstance(uploadFilePath).Length,
                    Type = "ZIP" 
                }
            };

            var data = Upload<WHttpPutRequest,PutData, GetData>(Operation, uploadFilePath, request);

            stopwatch.Stop();
            Log.Debug($"performance: {stopwatch.ElapsedMilliseconds} ms");

            weldaVo.Utilities.Log.TraceExit();

            return data;
        }
        #endregion

        #region Download file

        public void Download(String downloadUrl, String downloadFilePath) {

            // A GET request is created only to get its auth token, which DownloadFile uses along
            // with the URL and target path.
            DownloadFile(CreateRequest<WHttpGetRequest>().AuthToken, downloadUrl, downloadFilePath);
        }


        #endregion

    }
}
