/*
 * Forwards each entry, at one of four levels or as an exception, to Log together with the name of
 * the member that called in, found by walking the stack; the url overloads first prefix the
 * message through OfServer.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The product's log of events worth reporting; here it writes to the client's log. An entry
    /// about a server's page starts with the server ("[host:port]").
    /// </summary>
    public static class WProdCloudLog
    {
        /// <summary>
        /// Each public method must stay a real stack frame: Caller reads frame 2, counting itself
        /// as 0 and this method as 1, so inlining either would log the wrong member.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(string message) => Log.Info(message, Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(string url, string message) => Log.Info(OfServer(url, message), Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(string message) => Log.Warn(message, Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(string url, string message) => Log.Warn(OfServer(url, message), Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string message) => Log.Error(message, Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string url, string message) => Log.Error(OfServer(url, message), Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fatal(string message) => Log.Fatal(message, Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fatal(string url, string message) => Log.Fatal(OfServer(url, message), Caller());

        /// <summary>
        /// A null message is passed on to Log unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PublishException(ExceptionType type, Exception ex, string message = null)
            => Log.PublishException(type, ex, message, Caller());

        /// <summary>
        /// Unlike the overload above, the message always goes through OfServer, so a null message
        /// still yields the bracketed server part followed by a space.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PublishException(string url, ExceptionType type, Exception ex, string message)
            => Log.PublishException(type, ex, OfServer(url, message), Caller());

        /// <summary>
        /// The bracketed part is what GetRelativeUrl returns for the url with its second argument
        /// true.
        /// </summary>
        private static string OfServer(string url, string message) => $"[{UrlUtil.GetRelativeUrl(url, true)}] {message}";

        /// <summary>
        /// The member that called the WProdCloudLog method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Caller() => new StackFrame(2).GetMethod()?.Name ?? string.Empty;
    }
}
