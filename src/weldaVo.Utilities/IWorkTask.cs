using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Runs work off the calling thread; a failure of the work is logged.
    /// </summary>
    public static class IWorkTask
    {
        public static Task Run_Async(Action action)
        {
            return Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.eCatchAll, ex, "background task");
                }
            });
        }
    }

    /// <summary>
    /// The thread calls the client makes, behind one place.
    /// </summary>
    public static class IWorkThread
    {
        public static void Sleep(int milliseconds) => Thread.Sleep(milliseconds);
    }

    /// <summary>
    /// The clock, behind one place.
    /// </summary>
    public static class IWorkDateTime
    {
        public static DateTime Now() => DateTime.Now;
    }

    /// <summary>
    /// A running process, as IWorkProcess hands it out.
    /// </summary>
    public interface IfIWorkProcess
    {
        string ProcessName { get; }

        int Id { get; }

        IntPtr MainWindowHandle { get; }

        /// <summary>
        /// The path of the process's program, or null when it cannot be read.
        /// </summary>
        string TryGetProcessFileName();

        bool HasExited { get; }
    }

    /// <summary>
    /// What a process is started with, as IWorkProcessStartInfo hands it out.
    /// </summary>
    public interface IfIWorkProcessStartInfo
    {
        string FileName { get; set; }

        string Arguments { get; set; }

        /// <summary>
        /// True when the shell starts it: FileName may then be a file, opened with the verb.
        /// </summary>
        bool UseShellExecute { get; set; }

        string Verb { get; set; }

        /// <summary>
        /// The verbs the system offers for FileName (empty when it offers none).
        /// </summary>
        string[] Verbs { get; }
    }

    /// <summary>
    /// Creates the start information of a program started directly (not through the shell).
    /// </summary>
    public static class IWorkProcessStartInfo
    {
        public static IfIWorkProcessStartInfo CreateInstance() => new WorkProcessStartInfo();

        /// <summary>
        /// The start information of a file the shell opens (with the verb set later).
        /// </summary>
        public static IfIWorkProcessStartInfo CreateInstanceWithFileName(string fileName) =>
            new WorkProcessStartInfo { FileName = fileName, UseShellExecute = true };

        internal class WorkProcessStartInfo : IfIWorkProcessStartInfo
        {
            public ProcessStartInfo StartInfo { get; } = new ProcessStartInfo { UseShellExecute = false };

            public string FileName
            {
                get => StartInfo.FileName;
                set => StartInfo.FileName = value;
            }

            public string Arguments
            {
                get => StartInfo.Arguments;
                set => StartInfo.Arguments = value;
            }

            public bool UseShellExecute
            {
                get => StartInfo.UseShellExecute;
                set => StartInfo.UseShellExecute = value;
            }

            public string Verb
            {
                get => StartInfo.Verb;
                set => StartInfo.Verb = value;
            }

            public string[] Verbs => StartInfo.Verbs ?? new string[0];
        }
    }

    /// <summary>
    /// The processes of the system, behind settable seams.
    /// </summary>
    public static class IWorkProcess
    {
        public static Func<IfIWorkProcess> GetCurrentProcess { get; set; } = () => new WorkProcess(Process.GetCurrentProcess());

        public static Func<string, IfIWorkProcess[]> GetProcessesByName { get; set; } =
            name => Array.ConvertAll(Process.GetProcessesByName(name), p => (IfIWorkProcess)new WorkProcess(p));

        /// <summary>
        /// The running process of that id; null when none runs.
        /// </summary>
        public static Func<int, IfIWorkProcess> GetProcessById { get; set; } = id =>
        {
            try
            {
                return new WorkProcess(Process.GetProcessById(id));
            }
            catch (ArgumentException)
            {
                return null;
            }
        };

        /// <summary>
        /// Opens a file or address in the program the system associates with it.
        /// </summary>
        public static Process Start(string fileNameOrUrl) => Process.Start(fileNameOrUrl);

        /// <summary>
        /// Starts a program with arguments.
        /// </summary>
        public static Func<string, string, Process> StartWithArguments { get; set; } = (fileName, arguments) => Process.Start(fileName, arguments);

        /// <summary>
        /// Starts a program as the start information describes it; null when the shell handed
        /// the file to a program that was already running.
        /// </summary>
        public static IfIWorkProcess StartWithStartInfo(IfIWorkProcessStartInfo startInfo)
        {
            Process process = Process.Start(((IWorkProcessStartInfo.WorkProcessStartInfo)startInfo).StartInfo);
            return process == null ? null : new WorkProcess(process);
        }

        private class WorkProcess : IfIWorkProcess
        {
            private readonly Process _process;

            public WorkProcess(Process process)
            {
                _process = process;
            }

            public string ProcessName => _process.ProcessName;

            public int Id => _process.Id;

            public bool HasExited => _process.HasExited;

            public IntPtr MainWindowHandle => _process.MainWindowHandle;

            public string TryGetProcessFileName()
            {
                try
                {
                    return _process.MainModule?.FileName;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Runs work on the thread a dispatcher was taken on.
    /// </summary>
    public interface IfIWorkDispatcher
    {
        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it.
        /// </summary>
        void Invoke(Action action);
    }

    /// <summary>
    /// Hands out the dispatcher of the calling thread: its synchronization context (the UI
    /// thread's message loop); on a thread without one the work runs on the calling thread.
    /// </summary>
    public static class IWorkDispatcher
    {
        public static IfIWorkDispatcher CurrentDispatcher() => new WorkDispatcher(SynchronizationContext.Current);

        private class WorkDispatcher : IfIWorkDispatcher
        {
            private readonly SynchronizationContext _context;

            public WorkDispatcher(SynchronizationContext context)
            {
                _context = context;
            }

            public void Invoke(Action action)
            {
                if (_context == null || _context == SynchronizationContext.Current)
                {
                    action();
                }
                else
                {
                    _context.Send(_ => action(), null);
                }
            }
        }
    }

    /// <summary>
    /// The WinForms application calls, behind one place.
    /// </summary>
    public static class IWorkApplication
    {
        public static void DoEvents() => Application.DoEvents();
    }

    /// <summary>
    /// The clipboard, behind one place.
    /// </summary>
    public static class IWorkClipboard
    {
        public static void SetText(string text) => Clipboard.SetText(text);
    }

    /// <summary>
    /// Shows the wait cursor over the client's windows while something takes long.
    /// </summary>
    public static class WWaitCursor
    {
        /// <summary>
        /// Shows the wait cursor and returns at once.
        /// </summary>
        public static void ShowAsync()
        {
            Application.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void Hide()
        {
            Application.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
        }
    }
}
