/*
 * A COM-visible dual interface. It offers logging at five severity levels and an isJSLogger query
 * on the logger instance.
 */
using System.Runtime.InteropServices;

namespace iwForms
{
    [ComVisible(true)]
    [Guid("C2E6C48C-1A26-4C68-9D58-5186DA7EE4DD")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILogger
    {
        void Debug(string value);
        void Info(string value);
        void Warn(string value);
        void Error(string value);
        void Fatal(string value);
        bool isJSLogger();
    }
}
