using System;
using System.Runtime.Serialization.Json;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.Work.Tools.Host
{
    /// <summary>
    /// Aggregates the base session, HTTP session and extended HTTP session contracts, so an
    /// implementer must satisfy all of them and also release its resources through Dispose.
    /// </summary>
    public interface IWHostSession2 : IWHostSession, IWHttpSession, IWHttpSessionEx, IDisposable
    {
        /// <summary>
        /// UserEmail saved during the change password
        /// </summary>
        string UserEmail { get;  }

        /// <summary>
        /// Is server reachable
        /// </summary>
        bool IsServerReachable { get; }
                
        /// <summary>
        /// Workconnector instance associated to the host session
        /// </summary>
        IWWeldaVoWorkConnector WorkConnector { get; }

        /// <summary>
        /// DMS Web URL prefix to be appended to construct the file link
        /// </summary>
        string WebUrlPrefix { get; }
    }

    /// <summary>
    /// Command interface to get version info of web application
    /// </summary>
    public interface IWWebAppVersionRequester
    {
        System.Version GetVersionInfo();
    }

    /// <summary>
    /// Command interface to get login user Id
    /// </summary>
    public interface IWUserRequester
    {
        string GetLoginUserId();
    }

    /// <summary>
    /// Command Interface to destroy a session
    /// </summary>
    public interface IWLogoffRequester
    {
        /// <summary>
        /// Returns an int status rather than throwing; on failure the detail is read from LastError
        /// afterwards.
        /// </summary>
        int Execute();
        string LastError { get; }
    }

    /// <summary>
    /// IWPickerServerList was renamed to IWHostSessionManager2
    /// This interface has been kept for backward compatibility
    /// </summary>
    public interface IWPickerServerList
    {
        /// <summary>
        /// CurrentSession is settable separately from Sessions, so nothing here ties it to an entry
        /// of the array.
        /// </summary>
        IWHostSession [] Sessions { get; }
        IWHostSession CurrentSession { get; set; }
    }

    /// <summary>
    /// IWSessionCache was renamed to IWHostSessionCache2
    /// This interface has been kept for backward compatibility
    /// </summary>
    public interface IWSessionCache
    {
        /// <summary>
        /// Start, Terminate and IsRunning all report through int results, so callers check return
        /// codes instead of catching exceptions.
        /// </summary>
        int Start();
        int Terminate();
        int IsRunning();
    }

    /// <summary>
    /// Methods to Launch Document
    /// </summary>
    public interface IWWeldaVoWorkConnector
    {
        /// <summary>
        /// Each variant takes the same link string and differs only in how the document is opened.
        /// </summary>
        void OpenDocumentFromLink(string link);
        void OpenDocumentProtectedFromLink(string link);
        void OpenDocumentReadonlyFromLink(string link);
        void SavenSyncFromFile(string filePath);
    }

}
