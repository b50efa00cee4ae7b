namespace weldaVo.Utilities
{
    /// <summary>
    /// The trace levels of Log.TraceEnter and Log.TraceExit, by area.
    /// </summary>
    public static class Logger
    {
        public static class Level
        {
            /// <summary>
            /// Traces of the code plug-ins reach (the picker forms).
            /// </summary>
            public const int PLUGIN = 3;
        }
    }
}
