// Part of the stand-in for the Office interop assemblies, written for this project (Office is a host
// program and is not run): what the stand-in's objects share. None of it is visible to the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office
{
    /// <summary>The line each object prints, the files it opens and the PDFs it writes.</summary>
    internal static class StandIn
    {
        /// <summary>Prints one line of what Office did (on the console, where the host shows it).</summary>
        internal static void Say(string line) => Console.WriteLine(line);

        /// <summary>An optional argument as given, or null when it was left out (null or Type.Missing).</summary>
        internal static object Given(object value) => value == null || value == Type.Missing ? null : value;

        /// <summary>A text in quotes on one line.</summary>
        internal static string Quote(string text) =>
            "\"" + (text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n") + "\"";

        /// <summary>The full path of a file to open or attach; as in Office, a missing file is a COM error.</summary>
        internal static string Existing(string path, string app)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new COMException($"{app} cannot find the file \"{path}\".");
            return Path.GetFullPath(path);
        }

        /// <summary>Writes the PDF an export asks for: a small plain file that says what it stands for.</summary>
        internal static void WritePdf(string source, string output, string app) =>
            File.WriteAllText(output, $"Stand-in PDF (stubs/Office): \"{source}\" exported as PDF by {app}.{Environment.NewLine}");
    }

    /// <summary>The files an application has open; once it has quit, it opens no more.</summary>
    internal sealed class Opened<T> : IEnumerable where T : class
    {
        private readonly List<T> _items = new List<T>();
        private readonly string _app;
        private bool _ended;

        internal Opened(string app) { _app = app; }

        internal int Count => _items.Count;

        /// <summary>The one opened last (the active one), or null.</summary>
        internal T Last => _items.Count > 0 ? _items[_items.Count - 1] : null;

        internal T Add(T item)
        {
            if (_ended)
                throw new COMException($"{_app} has quit.");
            _items.Add(item);
            return item;
        }

        internal void Remove(T item) => _items.Remove(item);

        internal void Quit()
        {
            _items.Clear();
            _ended = true;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
