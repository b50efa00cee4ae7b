using System;
using System.IO;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Keeps texts beside a file in its alternate data streams ("file:stream"), and backup copies
    /// of them in sidecar files named after the file with the stream's extension ("Memo.prf"
    /// beside "Memo.docx" for the stream "weldavo.prf"), for places where streams get lost.
    /// </summary>
    public static class WADSManager
    {
        /// <summary>
        /// The path of the file's alternate stream.
        /// </summary>
        public static string GetAlternateStreamName(string filePath, string streamName) => filePath + ":" + streamName;

        /// <summary>
        /// The path of the sidecar file that backs up the stream.
        /// </summary>
        public static string GetWritableAltStreamName(string filePath, string streamName)
        {
            string folder = Path.GetDirectoryName(filePath) ?? string.Empty;
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(filePath) + Path.GetExtension(streamName));
        }

        /// <summary>
        /// Writes the text (UTF-8) into the file's stream; with keepFileTime the file's last
        /// write time is put back afterwards, so writing the stream does not count as a change
        /// of the file. False when the file is missing or the stream cannot be written.
        /// </summary>
        public static bool WriteAlternateStream(string filePath, string streamName, string text, bool keepFileTime)
        {
            if (FileUtil.FileExists(filePath) != 1)
                return false;
            try
            {
                DateTime lastWrite = File.GetLastWriteTimeUtc(filePath);
                File.WriteAllText(GetAlternateStreamName(filePath, streamName), text ?? string.Empty, new UTF8Encoding(false));
                if (keepFileTime)
                    File.SetLastWriteTimeUtc(filePath, lastWrite);
                return true;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, $"WriteAlternateStream {filePath}:{streamName}");
                return false;
            }
        }

        /// <summary>
        /// The text of the file's stream, or null when there is none.
        /// </summary>
        public static StringBuilder ReadAlternateStream(string filePath, string streamName)
        {
            return ReadText(GetAlternateStreamName(filePath, streamName));
        }

        public static bool DefaultAlternateStreamExists(string filePath, string streamName)
        {
            return FileUtil.FileExists(GetAlternateStreamName(filePath, streamName)) == 1;
        }

        /// <summary>
        /// Removes the file's stream; a missing one is fine.
        /// </summary>
        public static void RemoveAlternateStream(string filePath, string streamName)
        {
            string name = GetAlternateStreamName(filePath, streamName);
            try
            {
                if (FileUtil.FileExists(name) == 1)
                    File.Delete(name);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, "RemoveAlternateStream " + name);
            }
        }

        /// <summary>
        /// The text of the stream's backup copy, or null when there is none.
        /// </summary>
        public static StringBuilder ReadBackupProfile(string filePath, string streamName)
        {
            return ReadText(GetWritableAltStreamName(filePath, streamName));
        }

        /// <summary>
        /// Writes the backup copy of the stream; with keepFileTime the document file's last write
        /// time is put back afterwards.
        /// </summary>
        public static void WriteBackupProfile(string filePath, string streamName, string text, bool keepFileTime)
        {
            bool exists = FileUtil.FileExists(filePath) == 1;
            DateTime lastWrite = exists ? File.GetLastWriteTimeUtc(filePath) : DateTime.MinValue;
            File.WriteAllText(GetWritableAltStreamName(filePath, streamName), text ?? string.Empty, new UTF8Encoding(false));
            if (keepFileTime && exists)
                File.SetLastWriteTimeUtc(filePath, lastWrite);
        }

        private static StringBuilder ReadText(string path)
        {
            try
            {
                return FileUtil.FileExists(path) == 1 ? new StringBuilder(File.ReadAllText(path, Encoding.UTF8)) : null;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, "read " + path);
                return null;
            }
        }
    }
}
