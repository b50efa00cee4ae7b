using System;
using System.Runtime.CompilerServices;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The product's log of events worth reporting; here it writes to the client's log.
    /// </summary>
    public static class WProdCloudLog
    {
        public static void Info(string message, [CallerMemberName] string member = "") => Log.Info(message, member);

        public static void Warn(string message, [CallerMemberName] string member = "") => Log.Warn(message, member);

        public static void Error(string message, [CallerMemberName] string member = "") => Log.Error(message, member);

        public static void Fatal(string message, [CallerMemberName] string member = "") => Log.Fatal(message, member);

        public static void PublishException(ExceptionType type, Exception ex, string message, [CallerMemberName] string member = "")
            => Log.PublishException(type, ex, message, member);
    }
}
