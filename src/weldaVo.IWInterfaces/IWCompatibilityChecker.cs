namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The features of the server's web application that the client adapts to.
    /// </summary>
    public enum EnumCapability
    {
        /// <summary>
        /// A picker page can take new input parameters without loading again.
        /// </summary>
        DynamicLoading,
        /// <summary>
        /// The page tells the client when it has loaded and when it was reset.
        /// </summary>
        JavascriptToCPlus,
        /// <summary>
        /// The work pane runs in the embedded Chromium (WebView2) engine.
        /// </summary>
        EmbeddedChromiumEngine,
        /// <summary>
        /// The work pane page reports its own health.
        /// </summary>
        WorkPaneViolationReporting,
        /// <summary>
        /// The work pane can show documents (the pane viewer).
        /// </summary>
        PANE_VIEWER,
    }

    /// <summary>
    /// Tells which capabilities the server's web application has.
    /// </summary>
    public interface IWCompatibilityChecker
    {
        /// <summary>
        /// The version of the server's web application; null while unknown.
        /// </summary>
        string WebAppVersion { get; }

        /// <summary>
        /// Asks the server when it has not been asked yet.
        /// </summary>
        bool IsCapabilityAvailable(EnumCapability capability);

        /// <summary>
        /// Answers from what the server said before, without asking it.
        /// </summary>
        bool IsCapabilityAvailableOffline(EnumCapability capability);
    }

    /// <summary>
    /// A connection that holds a session token.
    /// </summary>
    public interface IWConnector
    {
        object Token { get; }
    }
}
