/*
 * Holds the result of one request: either a username and token with SuccessCode, or only a result
 * code.
 */
namespace MsGraphAuthenticator
{
    public class MsGraphResultData
    {
        private string username;
        private string token;
        private int resultCode;

        public MsGraphResultData(string username, string token)
        {
            this.username = username;
            this.token = token;
            this.resultCode = WelvitorMsGraph.SuccessCode;
        }

        /// <summary>
        /// Username and token stay null, so App_Exit reports failure for token acquisition even
        /// when SuccessCode is passed here.
        /// </summary>
        public MsGraphResultData(int resultCode)
        {
            this.resultCode = resultCode;
        }

        public string Token
        {
            get { return this.token; }
        }

        public string Username
        {
            get { return this.username; }
        }

        public int ResultCode
        {
            get { return this.resultCode; }
        }
    }
}
