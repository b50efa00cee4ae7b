using System;
using System.Globalization;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The helpers of the document commands: an Office application by its ProgId, and the dates
    /// that PDFs carry.
    /// </summary>
    public partial class Utilities
    {
        /// <summary>
        /// The running instance of the program (processName, ProgId progId), else a new one;
        /// null when neither can be had. fMAPINotSetup tells that the program runs but gives no
        /// instance, as Outlook does without a mail session (MAPI).
        /// </summary>
        internal static object GetActiveObject(IWCommand wCmd, ref bool fMAPINotSetup, string processName, string progId)
        {
            Log.TraceEnter(progId);
            object application = null;
            try
            {
                application = Marshal.GetActiveObject(progId);
            }
            catch (Exception ex)
            {
                Log.Debug($"no running {processName} ({progId}): {ex.Message}");
            }
            try
            {
                if (application == null && System.Diagnostics.Process.GetProcessesByName(processName).Length > 0)
                {
                    // It runs but gives no instance: Outlook does so while it has no mail session.
                    fMAPINotSetup = true;
                }
                else if (application == null)
                {
                    Type type = Type.GetTypeFromProgID(progId);
                    application = type == null ? null : Activator.CreateInstance(type);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{wCmd?.Name}: cannot start {processName} ({progId}): {ex.Message}");
                application = null;
            }
            Log.TraceExit(application == null ? "none" : progId);
            return application;
        }

        /// <summary>
        /// A date as a PDF gives it ("D:YYYYMMDDHHmmSS" with "Z" or an offset such as "+01'00'",
        /// the later parts optional) or as text in the invariant culture; in UTC.
        /// </summary>
        internal static bool TryParse(string text, out DateTime date)
        {
            date = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            if (text.StartsWith("D:", StringComparison.OrdinalIgnoreCase))
            {
                string digits = text.Substring(2), offset = "Z";
                int sign = digits.IndexOfAny(new[] { 'Z', 'z', '+', '-' });
                if (sign >= 0)
                {
                    offset = digits.Substring(sign).Replace("'", "");
                    digits = digits.Substring(0, sign);
                    if (offset.Length == 3)
                        offset += "00";
                }
                if (digits.Length < 4 || digits.Length % 2 != 0)
                    return false;
                digits += "0101000000".Substring(Math.Min(10, digits.Length - 4));
                text = digits.Substring(0, 14) + (offset.ToUpperInvariant() == "Z" ? "+0000" : offset);
                return DateTime.TryParseExact(text, "yyyyMMddHHmmsszzz", CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal, out date);
            }
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);
        }
    }
}
