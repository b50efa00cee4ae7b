namespace weldaVo.iwCommands
{
    /// <summary>
    /// The connect command, by the name WGetAvailableServers reports: it connects as
    /// WSnapConnectCmd does.
    /// </summary>
    public class WConnectCmd : WSnapConnectCmd
    {
    }
}
