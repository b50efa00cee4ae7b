// A stand-in for the DotNetBrowser renderer, written for this project: the browser events iwForms
// subscribes to and their arguments.
using System;

namespace DotNetBrowser.Events
{
    public delegate void StartLoadingFrameHandler(object sender, StartLoadingArgs e);
    public delegate void ProvisionalLoadingFrameHandler(object sender, ProvisionalLoadingArgs e);
    public delegate void FinishLoadingFrameHandler(object sender, FinishLoadingEventArgs e);
    public delegate void FailLoadingFrameHandler(object sender, FailLoadingEventArgs e);
    public delegate void ScriptContextCreatedHandler(object sender, ScriptContextEventArgs e);
    public delegate void ScriptContextDestroyedHandler(object sender, ScriptContextEventArgs e);
    public delegate void ConsoleMessageHandler(object sender, ConsoleEventArgs e);
    public delegate void DragDropHandler(object sender, DragDropEventArgs e);

    public class StartLoadingArgs : EventArgs
    {
        public StartLoadingArgs(string url, bool isMainFrame) { ValidatedURL = url; IsMainFrame = isMainFrame; }
        public string ValidatedURL { get; }
        public bool IsMainFrame { get; }
    }

    public class ProvisionalLoadingArgs : EventArgs
    {
        public ProvisionalLoadingArgs(string url, bool isMainFrame) { Url = url; IsMainFrame = isMainFrame; }
        public string Url { get; }
        public bool IsMainFrame { get; }
    }

    public class FinishLoadingEventArgs : EventArgs
    {
        public FinishLoadingEventArgs(string url, bool isMainFrame) { ValidatedURL = url; IsMainFrame = isMainFrame; }
        public string ValidatedURL { get; }
        public bool IsMainFrame { get; }
    }

    public class FailLoadingEventArgs : EventArgs
    {
        public FailLoadingEventArgs(string url, bool isMainFrame, NetError errorCode, string errorDescription)
        {
            ValidatedURL = url; IsMainFrame = isMainFrame; ErrorCode = errorCode; ErrorDescription = errorDescription;
        }
        public string ValidatedURL { get; }
        public bool IsMainFrame { get; }
        public NetError ErrorCode { get; }
        public string ErrorDescription { get; }
    }

    public class ScriptContextEventArgs : EventArgs
    {
        public ScriptContextEventArgs(bool isMainFrame) { IsMainFrame = isMainFrame; }
        public bool IsMainFrame { get; }
    }

    public class ConsoleEventArgs : EventArgs
    {
        public ConsoleEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public class DragDropEventArgs : EventArgs
    {
        public DragDropEventArgs(System.Runtime.InteropServices.ComTypes.IDataObject dataObject) { DataObject = dataObject; }
        public System.Runtime.InteropServices.ComTypes.IDataObject DataObject { get; }
    }

    public class TitleEventArgs : EventArgs
    {
        public TitleEventArgs(string title) { Title = title; }
        public string Title { get; }
    }
}
