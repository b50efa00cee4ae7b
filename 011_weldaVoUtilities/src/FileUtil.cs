using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Small file helpers that answer instead of throwing.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// The extension with its dot (".docx"), or an empty string when the name has none.
        /// </summary>
        public static string GetExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return string.Empty;
            try
            {
                return Path.GetExtension(fileName) ?? string.Empty;
            }
            catch (ArgumentException)
            {
                int dot = fileName.LastIndexOf('.');
                return dot >= 0 ? fileName.Substring(dot) : string.Empty;
            }
        }

        /// <summary>
        /// 1 when the file exists, 0 when it does not, -1 when the path is not a valid one.
        /// </summary>
        public static int FileExists(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return 0;
            try
            {
                return File.Exists(fileName) ? 1 : 0;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, fileName);
                return -1;
            }
        }

        /// <summary>
        /// True when the file exists and another handle keeps it from being opened exclusively.
        /// </summary>
        public static bool IsInUse(string fileName)
        {
            if (FileExists(fileName) != 1)
                return false;
            try
            {
                using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // A read-only or protected file is not in use; it cannot be locked at all.
                return false;
            }
        }

        /// <summary>
        /// True for an editor's temporary file: a name starting with "~", a .tmp extension, or
        /// the temporary attribute.
        /// </summary>
        public static bool IsTempFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            string name = Path.GetFileName(fileName);
            if (name.StartsWith("~", StringComparison.Ordinal)
                || string.Equals(GetExtension(name), ".tmp", StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                return File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.Temporary) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True for a local file that counts as a document: not hidden, not a system file, not
        /// read-only unless includeReadOnly, not an editor's temporary file or desktop.ini, not a
        /// profile sidecar (.prf, .mhc, .ctx); with an extension in includeFilter when one is
        /// given (null accepts all); and, when numberOfDays is above 0, written within that many
        /// whole days before now.
        /// </summary>
        public static bool ShouldHandleLocalFile(FileInfo file, bool includeReadOnly, List<string> includeFilter, long numberOfDays, DateTime now)
        {
            if (file == null || !file.Exists)
                return false;
            if ((file.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0
                || (!includeReadOnly && (file.Attributes & FileAttributes.ReadOnly) != 0)
                || IsTempFile(file.FullName)
                || string.Equals(file.Name, "desktop.ini", StringComparison.OrdinalIgnoreCase)
                || new[] { ".prf", ".mhc", ".ctx" }.Contains(file.Extension, StringComparer.OrdinalIgnoreCase))
                return false;
            if (includeFilter != null && !includeFilter.Contains(file.Extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase))
                return false;
            return numberOfDays <= 0 || (now - file.LastWriteTime).Days <= numberOfDays;
        }

        /// <summary>
        /// True when the file exists and carries the read-only attribute.
        /// </summary>
        public static bool IsReadOnly(string fileName)
        {
            if (FileExists(fileName) != 1)
                return false;
            try
            {
                return (File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The SHA-256 of the file's content as lower-case hex, or an empty string when it cannot
        /// be read.
        /// </summary>
        public static string GetFileChecksum(string fileName)
        {
            if (FileExists(fileName) != 1)
                return string.Empty;
            try
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var sha = SHA256.Create())
                {
                    var hex = new StringBuilder();
                    foreach (byte b in sha.ComputeHash(stream))
                        hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                    return hex.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, fileName);
                return string.Empty;
            }
        }

        /// <summary>
        /// The file name without the given extension (".docx", compared without case) when it
        /// ends with it, and without its folder unless keepFolder: "C:\a\Report.docx" with
        /// ".docx" gives "Report".
        /// </summary>
        public static string GetFileNameWithoutExtension(string fileName, string extension, bool keepFolder)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            string name = keepFolder ? fileName : Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(extension) && name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - extension.Length);
            }
            return name;
        }

        /// <summary>
        /// True for a non-empty run of decimal digits that fits a long.
        /// </summary>
        public static bool IsNumeric(string text)
        {
            return !string.IsNullOrEmpty(text)
                && long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out _);
        }
    }
}
