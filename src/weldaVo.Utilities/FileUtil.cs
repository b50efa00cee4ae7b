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
    public class FileUtil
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
        private static readonly char[] InvalidNameChars =
            Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();

        /// <summary>
        /// The text made a file or folder name: characters that names may not hold become "_".
        /// </summary>
        public static string GetReplacedString(string text)
        {
            var name = new string((text ?? string.Empty).Select(c => InvalidNameChars.Contains(c) ? '_' : c).ToArray()).Trim().TrimEnd('.');
            return name.Length == 0 ? "_" : name;
        }

        /// <summary>
        /// The description part of a document's file name: the name without its folder, its
        /// extension and the numbers part ("(12.1)") that follows the description.
        /// </summary>
        public static string GetDescriptionFromFileName(string fileName, string numbers)
        {
            string name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
            if (!string.IsNullOrEmpty(numbers) && name.EndsWith(numbers, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - numbers.Length);
            return name.Trim();
        }

        /// <summary>
        /// Deletes the file, read-only or not; true when it is gone (or was never there).
        /// </summary>
        public static bool DeleteFile(string fileName)
        {
            if (FileExists(fileName) != 1)
                return true;
            try
            {
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, fileName);
                return false;
            }
        }

        /// <summary>
        /// Copies the file, making the destination's folder; with overwrite a read-only file there is
        /// replaced too.
        /// </summary>
        public static void FileCopy(string source, string destination, bool overwrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
            if (overwrite && FileExists(destination) == 1)
                File.SetAttributes(destination, FileAttributes.Normal);
            File.Copy(source, destination, overwrite);
        }

        /// <summary>
        /// Sets the file's attributes; false when the file is missing or they cannot be set.
        /// </summary>
        public static bool ChangeFileAttribute(string fileName, FileAttributes attributes)
        {
            if (FileExists(fileName) != 1)
                return false;
            try
            {
                File.SetAttributes(fileName, attributes);
                return true;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, fileName);
                return false;
            }
        }

        /// <summary>
        /// The path itself when no file is there, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string GetUniqueFileName(string fileName)
        {
            if (FileExists(fileName) != 1)
                return fileName;
            string folder = Path.GetDirectoryName(fileName) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            for (int n = 1; ; n++)
            {
                string candidate = Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", name, n, extension));
                if (FileExists(candidate) != 1)
                    return candidate;
            }
        }

        /// <summary>
        /// The file an upload can read: the file itself, or, while another program holds it open,
        /// a copy of it in the temporary folder (with keepFileName a copy of the same name in a
        /// folder of its own, else one named as GetTempEmailFileName with the file's extension).
        /// The caller deletes a copy when done.
        /// </summary>
        public static string GetValidImportableFile(string fileName, bool keepFileName = false)
        {
            if (!IsInUse(fileName))
                return fileName;
            string copy = GetTempEmailFileName();
            if (keepFileName)
            {
                Directory.CreateDirectory(copy);
                copy = Path.Combine(copy, Path.GetFileName(fileName));
            }
            else
                copy += GetExtension(fileName);
            File.Copy(fileName, copy, true);
            Log.Debug($"{fileName} is in use, uploading the copy {copy}");
            return copy;
        }

        /// <summary>
        /// True for a file the client made in the temporary folder (see GetTempEmailFileName).
        /// </summary>
        public bool IsweldaVoTempFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            string temp = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(fileName);
            return full.StartsWith(temp, StringComparison.OrdinalIgnoreCase)
                && full.Substring(temp.Length).StartsWith("weldaVo-", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A new file name in the temporary folder, without an extension.
        /// </summary>
        public static string GetTempEmailFileName()
        {
            return Path.Combine(Path.GetTempPath(), "weldaVo-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Creates the folder when it is not there; false when it cannot be created.
        /// </summary>
        public static bool EnsureDirectoryExists(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                return true;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, folder);
                return false;
            }
        }

        /// <summary>
        /// True when the comma-separated list holds the item, without regard to case.
        /// </summary>
        public static bool FoundMatch(string list, string item)
        {
            if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(item))
                return false;
            return list.Split(',').Any(entry => string.Equals(entry.Trim(), item.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Creates the folder when it is not there (the file's folder when isFile); false when it
        /// cannot be created.
        /// </summary>
        public static bool EnsureDirectoryExists(string path, bool isFile)
        {
            return EnsureDirectoryExists(isFile ? Path.GetDirectoryName(Path.GetFullPath(path)) : path);
        }

        private static readonly Dictionary<string, string> ApplicationTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "winword", "doc,docx,docm,dot,dotx,dotm,rtf,txt,htm,html" },
            { "excel", "xls,xlsx,xlsm,xlsb,xlt,xltx,xltm,csv" },
            { "powerpnt", "ppt,pptx,pptm,pps,ppsx,ppsm,pot,potx,potm" },
            { "outlook", "msg,eml" },
            { "acrobat", "pdf" },
            { "visio", "vsd,vsdx,vsdm,vss,vssx,vst,vstx" },
            { "winproj", "mpp,mpt" },
        };

        /// <summary>
        /// True when the application (by its program name; none means any application) opens
        /// files of the extension. A type the application does not open is to be downloaded and
        /// opened in its own program: asDownload becomes true when downloadOthers is set.
        /// </summary>
        public static bool IsFileTypeSupported(string applicationName, string extension, ref bool asDownload, bool downloadOthers)
        {
            string application = string.IsNullOrEmpty(applicationName) ? null : Path.GetFileNameWithoutExtension(applicationName);
            if (application == null || !ApplicationTypes.TryGetValue(application, out string types))
                return true;
            bool supported = FoundMatch(types, (extension ?? string.Empty).TrimStart('.'));
            if (!supported && downloadOthers)
                asDownload = true;
            return supported;
        }

        /// <summary>
        /// The program the system runs to open files of the extension.
        /// </summary>
        public static string GetExecFileAssociatedToExtension(string extension) => GetExecFileAssociatedToExtension(extension, "open", true);

        /// <summary>
        /// The path of the program the system runs for the verb on files of the extension, from
        /// the file types registered under HKEY_CLASSES_ROOT (.ext, then its type's
        /// shell\verb\command); with openWhenMissing, that of the "open" verb when the type has
        /// no such verb. Empty when none is registered.
        /// </summary>
        public static string GetExecFileAssociatedToExtension(string extension, string verb, bool openWhenMissing)
        {
            if (string.IsNullOrEmpty(extension))
                return string.Empty;
            if (!extension.StartsWith("."))
                extension = "." + extension;
            string type = RegistryHandler.GetStringValue(Microsoft.Win32.Registry.ClassesRoot, extension, string.Empty, null);
            string Command(string v) => string.IsNullOrEmpty(type) ? null
                : RegistryHandler.GetStringValue(Microsoft.Win32.Registry.ClassesRoot, type + @"\shell\" + v + @"\command", string.Empty, null);
            string command = Command(verb);
            if (string.IsNullOrEmpty(command) && openWhenMissing)
                command = Command("open");
            if (string.IsNullOrEmpty(command))
                return string.Empty;
            command = command.Trim();
            if (command.StartsWith("\""))
                return command.Substring(1, Math.Max(0, command.IndexOf('"', 1) - 1));
            int space = command.IndexOf(' ');
            return space < 0 ? command : command.Substring(0, space);
        }
    }
}
