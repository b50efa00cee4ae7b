using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Kinds of exception that Log.PublishException records.
    /// </summary>
    public enum ExceptionType
    {
        General,
        BaseException,
        CallErrorException,
        Cmd,
        DEBUG,
        ERR,
        ET_COMMAND,
        ET_GENERAL,
        EXCEPTIONTYPE_ERROR,
        EXCEPTIONTYPE_FAILURE,
        EX_EXPECTED,
        Error,
        Exception,
        ExceptionContext,
        ExceptionTypeAll,
        ExceptionTypeComCatch,
        FATAL,
        LOCAL_EXCEPTION,
        NonFatal,
        PRODUCT,
        ThirdParty,
        Troubleshoot,
        TypeError,
        Unhandled,
        UnhandledException,
        UnknownException,
        WASM_EXCEPTION_COAUTHORING,
        WExtensionExceptionType,
        WObject,
        Warn,
        WindowsClient,
        _Exception,
        eCatchAll,
        iwCommand,
        iwGenericException,
    }

    /// <summary>
    /// Areas whose trace entries are marked.
    /// </summary>
    [Flags]
    public enum LogTraceFlags
    {
        LOG_TRACEFLAGS_NONE = 0,
        LOG_TRACEFLAGS_IWORKMANAGER = 1,
    }

    /// <summary>
    /// The level of a trace entry; an explicit one is written like any other trace.
    /// </summary>
    public enum LogLevel
    {
        LL_EXPLICIT,
    }

    /// <summary>
    /// The client's log. Entries go to one file, FileName, with the time, the level, the process
    /// and the calling member. The level comes from the WORK_LOG_LEVEL environment variable
    /// (Debug, Info, Warn, Error or Fatal; Info when unset); traces are written at Debug level.
    /// </summary>
    public static class Log
    {
        private enum Level { Debug, Info, Warn, Error, Fatal }

        private static readonly object _lock = new object();
        private static readonly Level _level = ReadLevel();

        /// <summary>
        /// The log file: weldaVo\Work\Logs\Work.log under the user's local application data.
        /// </summary>
        public static string FileName { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "weldaVo", "Work", "Logs", "Work.log");

        public static bool IsDebugEnabled => _level <= Level.Debug;

        public static void TraceEnter(string message = null, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "enter" + (message == null ? "" : ": " + message));

        public static void TraceEnter(LogTraceFlags flags, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "enter [" + flags + "]");

        /// <summary>
        /// A trace entry at one of the TracerItem levels.
        /// </summary>
        public static void TraceEnter(int traceLevel, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "enter");

        public static void TraceExit(int traceLevel, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "exit");

        public static void TraceEnter(LogLevel level, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "enter");

        public static void TraceExit(LogLevel level, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "exit");

        public static void TraceExit(string message = null, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "exit" + (message == null ? "" : ": " + message));

        public static void TraceExit(LogTraceFlags flags, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "exit [" + flags + "]");

        public static void TraceExit(string message, LogTraceFlags flags, [CallerMemberName] string member = "")
            => Write(Level.Debug, member, "exit [" + flags + "]: " + message);

        public static void Debug(string message, [CallerMemberName] string member = "") => Write(Level.Debug, member, message);

        public static void Info(string message, [CallerMemberName] string member = "") => Write(Level.Info, member, message);

        public static void Info(string message, Exception ex, [CallerMemberName] string member = "")
            => Write(Level.Info, member, message + Environment.NewLine + ex);

        public static void Warn(string message, [CallerMemberName] string member = "") => Write(Level.Warn, member, message);

        public static void Error(string message, [CallerMemberName] string member = "") => Write(Level.Error, member, message);

        public static void Error(string message, Exception ex, [CallerMemberName] string member = "")
            => Write(Level.Error, member, message + Environment.NewLine + ex);

        public static void Fatal(string message, [CallerMemberName] string member = "") => Write(Level.Fatal, member, message);

        /// <summary>
        /// Records an exception with its kind; the expected and debug kinds are written at Debug
        /// level, the others at Error level.
        /// </summary>
        public static void PublishException(ExceptionType type, Exception ex, string message = null, [CallerMemberName] string member = "")
        {
            var level = type == ExceptionType.EX_EXPECTED || type == ExceptionType.DEBUG ? Level.Debug : Level.Error;
            Write(level, member, $"{type}: {message}{Environment.NewLine}{ex}");
        }

        private static Level ReadLevel()
        {
            Level level;
            return Enum.TryParse(Environment.GetEnvironmentVariable("WORK_LOG_LEVEL"), true, out level) ? level : Level.Info;
        }

        private static void Write(Level level, string member, string message)
        {
            if (level < _level)
                return;
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {Process.GetCurrentProcess().Id} {member}: {message}";
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    File.AppendAllText(FileName, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log that cannot be written must not stop the caller.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
