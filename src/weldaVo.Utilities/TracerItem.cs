namespace weldaVo.Utilities
{
    /// <summary>
    /// Trace levels that Log.TraceEnter and Log.TraceExit take; traces go to the log at Debug
    /// level whatever their level.
    /// </summary>
    public static class TracerItem
    {
        public const int TRACE_LEVEL_VERBOSE = 2;
    }
}
