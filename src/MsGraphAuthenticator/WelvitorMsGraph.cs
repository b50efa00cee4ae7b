/// <summary>
/// MSAL client and tenant IDs, and exit codes 0 to 3 that MsGraphResultData and App_Exit report.
/// </summary>
class WelvitorMsGraph
{
    public const string ClientId = "YOUR_CLIENT_ID";
    public const string TenantId = "YOUR_TENANT_ID";

    public const int SuccessCode = 0;
    public const int GenericErrorCode = 1;
    public const int HttpErrorCode = 2;
    public const int UserCanceledCode = 3;
}
