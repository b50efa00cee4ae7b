/*
 * Hosts a DotNetBrowser view in a work pane. It forwards page script messages as plain strings,
 * collects the file names of items dragged onto the page, saves the zoom level, and asks the
 * application to close when the browser crashes. OnHook subscribes the crash, drag-enter and drop
 * handlers, and OnUnhook removes them. Drag-enter and drop both clear and refill m_sAttachments
 * through HandleDragAndDrop, and GetAttachments exposes that list. The first scripting-enabled
 * event restores the saved zoom. UnInitialize unhooks, clears the network delegate and stops the
 * browser, in that order.
 */
using System;
using weldaVo.IWInterfaces;
using System.Collections.Generic;
using weldaVo.Utilities;
using DotNetBrowser.Events;
using System.Windows.Forms;
using System.IO;
using DotNetBrowser;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics.CodeAnalysis;


namespace iwForms
{
    /// <summary>
    /// Relies on _browser, CreateInnerBrowser and the zoom methods inherited from
    /// WDotNetBrowserControl.
    /// </summary>
    public class WWorkPaneDotNetBrowserControl : WDotNetBrowserControl, IWorkPaneBrowserControl
    {
        #region implementation methods
        /// <summary>
        /// Returns the same list the drag handlers fill, not a copy.
        /// </summary>
        public List<string> GetAttachments()
        {
            return m_sAttachments;
        }
        #endregion

        /// <summary>
        /// Puts the current process behind IProcessWrapper so OnBrowserCrash reads the window
        /// handle, name and id through an interface. The private constructor means instances come
        /// only from GetCurrentProcess.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public class ProcessWrapper : IProcessWrapper {
            private readonly System.Diagnostics.Process _process;
            private ProcessWrapper( System.Diagnostics.Process p ) {
                this._process = p;
            }
            public static IProcessWrapper GetCurrentProcess() {
                var process = new ProcessWrapper( System.Diagnostics.Process.GetCurrentProcess() as System.Diagnostics.Process );
                return process;
            }
            public IntPtr MainWindowHandle {
                get {
                    // A null process yields IntPtr.Zero, which OnBrowserCrash treats as having no
                    // window to close.
                    return null == this._process ? IntPtr.Zero : this._process.MainWindowHandle;
                }
            }
            public string ProcessName {
                get {
                    return this._process.ProcessName;
                }
            }
            public int Id {
                get {
                    return this._process.Id;
                }
            }
        }

        /// <summary>
        /// Exposes only the three process members OnBrowserCrash reads.
        /// </summary>
        public interface IProcessWrapper {
            string ProcessName { get; }
            IntPtr MainWindowHandle { get; }
            int Id { get; }
        }

        /// <summary>
        /// Holds the file names from the most recent drag-enter or drop. It is cleared at the start
        /// of each of those events.
        /// </summary>
        private readonly List<string> m_sAttachments = new List<string>();

        #region constructors
        /// <summary>
        /// CreateInstance always passes true. A false argument skips creating the inner browser
        /// entirely.
        /// </summary>
        protected WWorkPaneDotNetBrowserControl( bool createInnerBrowser )
        {
            if ( createInnerBrowser )
            {
                // GetDataDirectory is evaluated here, so each control that creates a browser
                // advances the shared folder counter once.
                CreateInnerBrowser( "DotNetBrowser1", true, true, GetDataDirectory(), false );
            }
        }

        public static IWorkPaneBrowserControl CreateInstance()
        {
            return new WWorkPaneDotNetBrowserControl( true );
        }

        protected string GetDataDirectory()
        {
            // Each call advances a static counter, giving EMM1, EMM2 and so on under the default
            // data directory. Every call, even from the same instance, yields a new folder.
            return Path.Combine( BrowserPreferences.GetDefaultDataDir(), "EMM" + s_nNumBrowsers++ );
        }
        #endregion

        #region Private static data members
        /// <summary>
        /// Static, so the counter is shared by every instance in the process. The post-increment in
        /// GetDataDirectory returns the current value and then adds one.
        /// </summary>
        private static int s_nNumBrowsers { get; set; } = 1;
        #endregion

        #region public methods
        public void SetFocus()
        {
            // The parameterless overload always requests focus.
            SetFocus( true );
        }

        public void SetFocus( bool bFocus )
        {
            try
            {
                _browser.SetFocus( bFocus );
                // The log line is written only when the browser call succeeds. Any exception is
                // logged as expected and swallowed.
                Log.Info( "Set BrowserView Focus" );
            }
            catch ( Exception e )
            {
                Log.PublishException( ExceptionType.EX_EXPECTED, e, "Browser_SetFocus" );
            }
        }

        /// <summary>
        /// Failures while unhooking or stopping are logged, not thrown.
        /// </summary>
        public void UnInitialize()
        {
            try
            {
                // Unhooking runs first, so the crash and drag handlers are detached before the
                // network delegate is cleared and the browser is stopped.
                this.OnUnhook();
                this.ClearNetworkDelegate();
                this.Stop();
            }
            catch ( Exception e )
            {
                Log.PublishException( ExceptionType.EX_EXPECTED, e, "UnInitialize" );
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Replaces the base handling of page script messages with a string-only event for
        /// work-pane subscribers.
        /// </summary>
        protected override void _jsHandler_ReceivedMessage( System.Object sender, ScriptEventArgs e )
        {
            Log.TraceEnter();
            try
            {
                // Forwards only the message text; null arguments forward null.
                this.ReceivedMessage?.Invoke( sender, e?.Message );
            }
            catch ( Exception exception )
            {
                Log.PublishException( ExceptionType.EX_EXPECTED, exception, exception.Message );
            }
            Log.TraceExit();
        }

        protected override void OnHook()
        {
            // The base hook runs before these handlers are added, and OnUnhook removes them before
            // the base unhook runs.
            base.OnHook();
            _browser.OnBrowserCrash += Browser_Crashed;
            _browser.BrowserDragEnter += Browser_DragEnter;
            _browser.BrowserDropEvent += Browser_DropEvent;
        }

        protected override void OnUnhook()
        {
            // Removes the handlers before the base unhook, reversing OnHook.
            _browser.OnBrowserCrash -= Browser_Crashed;
            _browser.BrowserDragEnter -= Browser_DragEnter;
            _browser.BrowserDropEvent -= Browser_DropEvent;
            base.OnUnhook();
        }

        protected override void ZoomIn()
        {
            base.ZoomIn();
            // The new level is saved after each step, and Initialize reads it back for later work
            // panes.
            Preferences.WorkPane.SetZoomLevel( _browser.ZoomLevel );
        }

        protected override void ZoomOut()
        {
            base.ZoomOut();
            // Mirrors ZoomIn: the level reached after the step is stored.
            Preferences.WorkPane.SetZoomLevel( _browser.ZoomLevel );
        }
        #endregion

        #region event handlers
        private void Browser_DragEnter( object sender, DragDropEventArgs e )
        {
            try
            {
                Log.Info( "Browser_DragEnterEvent - " );
                // Each drag enter starts a fresh attachment list.
                m_sAttachments.Clear();
                HandleDragAndDrop( sender, e );
            }
            catch ( Exception exc )
            {
                Log.PublishException( ExceptionType.EX_EXPECTED, exc, "Browser_DragEnterEvent" );
            }
        }


        private void Browser_DropEvent( object sender, DragDropEventArgs e )
        {
            try
            {
                Log.Info( "Browser_DropEvent - " );
                // Clearing again on drop means the list holds only the dropped payload, not names
                // left over from the drag-enter pass.
                m_sAttachments.Clear();
                HandleDragAndDrop( sender, e );
            }
            catch ( Exception exc )
            {
                Log.PublishException( ExceptionType.EX_EXPECTED, exc, "Browser_DropEvent" );
            }
        }

        /// <summary>
        /// A null DragDropEventArgs yields a null DataObject, which makes HandleDragAndDrop do
        /// nothing.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public class WDotNetBrowserDragDropEventArgsWrapper : IWDotNetBrowserDragDropEventArgsWrapper {
            private readonly DragDropEventArgs _args;
            private WDotNetBrowserDragDropEventArgsWrapper( DragDropEventArgs e ) {
                this._args = e;
            }

            public static IWDotNetBrowserDragDropEventArgsWrapper CreateInstance( DragDropEventArgs e ) {
                return new WDotNetBrowserDragDropEventArgsWrapper( e );
            }

            public System.Runtime.InteropServices.ComTypes.IDataObject DataObject {
                get {
                    return this._args?.DataObject;
                }
            }
        }

        public interface IWDotNetBrowserDragDropEventArgsWrapper {
            System.Runtime.InteropServices.ComTypes.IDataObject DataObject { get; }
        }

        /// <summary>
        /// Reads file names from the drag payload's file group descriptor and appends them to
        /// m_sAttachments. Both event handlers clear the list before calling this, so one drop's
        /// names start from an empty list. Any exception is logged and swallowed, so names added
        /// before the failure stay in the list.
        /// </summary>
        protected void HandleDragAndDrop( object sender, DragDropEventArgs e )
        {
            try
            {
                var args = WDotNetBrowserDragDropEventArgsWrapper.CreateInstance(e);
                if ( args.DataObject != null )
                {
                    // The casts below rely on the wrapped data object returning these descriptor
                    // formats as string arrays.
                    System.Windows.Forms.IDataObject dataObj = OutlookDataObject.CreateInstance( new DataObject( args.DataObject as System.Runtime.InteropServices.ComTypes.IDataObject ) );

                    // The Unicode descriptor is tried first, with the ANSI one as fallback.
                    string[] filenames = (string[])dataObj.GetData( "FileGroupDescriptorW" );
                    if ( filenames == null )
                    {
                        filenames = (string[])dataObj.GetData( "FileGroupDescriptor" );
                    }
                    if ( filenames != null )
                    {
                        // One counter serves the whole drop, so suffixes keep rising: repeated
                        // "a.msg" and "b.msg" become "a_1.msg" and "b_2.msg". A repeated name with
                        // no dot after its first character, such as "notes" or ".msg", is added
                        // unchanged.
                        var i = 1;
                        for ( int index = 0; index < filenames.Length; index++ )
                        {
                            string filename = filenames[index];
                            // List.Contains uses ordinal, case-sensitive string equality, so
                            // "A.msg" and "a.msg" are both kept unchanged.
                            if ( m_sAttachments.Contains( filename ) )
                            {
                                // LastIndexOf puts the suffix before the final extension only. A
                                // repeated "a.b.msg" becomes "a.b_1.msg".
                                var dotPos = filename.LastIndexOf( ".", StringComparison.InvariantCulture );
                                if ( dotPos > 0 )
                                {
                                    var root = filename.Substring( 0, dotPos );
                                    filename = root + "_" + i++ + filename.Substring( dotPos );
                                }
                            }
                            Log.Info( "HandleDragAndDrop - " + filename );
                            m_sAttachments.Add( filename );
                        }
                    }
                    else
                    {
                        // Nothing is added in this case, so the list stays empty after the
                        // handler's clear.
                        Log.Info( "HandleDragAndDrop - unable to get FileGroupDescriptor" );
                    }
                }
            }
            catch ( Exception exc )
            {
                Log.PublishException( ExceptionType.EX_EXPECTED, exc, "HandleDragAndDrop" );
            }
        }

        /// <summary>
        /// Runs on the browser's crash event and passes through to OnBrowserCrash at most once.
        /// </summary>
        private void Browser_Crashed( object sender, EventArgs e )
        {
            // A crash is handled only once per control, and later crash events are ignored.
            if ( this.bBrowserCrashed )
            {
                return;
            }
            this.bBrowserCrashed = true;
            OnBrowserCrash();
        }

        protected void OnBrowserCrash()
        {
            try
            {
                // Reads the handle, name and id of the process running this control.
                var process = ProcessWrapper.GetCurrentProcess();
                var hWnd = process.MainWindowHandle;
                // IntPtr.Zero means the process reports no main window, so the close request is
                // skipped and only an error is logged.
                if (hWnd != IntPtr.Zero)
                {
                    Log.Warn( string.Format( "DotNetBrowser crashed, notify {0} (pid: {1}) to close", process.ProcessName, process.Id ) );
                    // Posts WM_CLOSE to the process's main window without waiting, so a browser
                    // crash asks the whole application to close.
                    PostMessage( hWnd, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero );
                }
                else
                {
                    Log.Error( string.Format( "DotNetBrowser crashed but cannot notify {0} ({1}) to close (reason: null main window handle)", process.ProcessName, process.Id ) );
                }
            }
            catch ( Exception e )
            {
                Log.PublishException( ExceptionType.EX_EXPECTED, e, e.Message );
            }
        }

        /// <summary>
        /// Instance wrapper around NativeMethods.PostMessage, used by OnBrowserCrash to send
        /// WM_CLOSE.
        /// </summary>
        private void PostMessage( IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam )
        {
            NativeMethods.PostMessage( hWnd, Msg, wParam, lParam );
        }
        #endregion

        #region properties
        /// <summary>
        /// Reads the browser's state directly on each access. Nothing is cached here.
        /// </summary>
        public bool DocumentLoaded
        {
            get
            {
                return _browser.DocumentLoaded;
            }
        }
        #endregion

        #region override property overrides
        /// <summary>
        /// The bInitialized flag makes this a one-time step per control, even though the
        /// scripting-enabled event may fire more than once.
        /// </summary>
        private void Initialize()
        {
            if ( !bInitialized )
            {
                // The saved zoom is applied once, on the first scripting-enabled event.
                _browser.ZoomLevel = Preferences.WorkPane.GetZoomLevel();
                bInitialized = true;
            }
        }

        protected override void _browser_ScriptingEnabled( object sender, ScriptContextEventArgs e )
        {
            // Initialize runs before subscribers are notified, so they already see the restored
            // zoom level.
            this.Initialize();
            // Subscribers are notified before the base handler runs.
            this.OnScriptingEnabled?.Invoke( this, new EventArgs() );
            base._browser_ScriptingEnabled( sender, e );
        }
        #endregion

        #region popup handler
        public void SetPopupHandler( Control host ) {
            // Each call installs a new handler tied to the given host control, in place of the one
            // set before.
            _browser.SetPopupHandler( new WDotNetBrowserPopupHandler( host ) );
        }
        #endregion

        #region data folder
        /// <summary>
        /// Always refuses a data folder reset and returns an empty caller id.
        /// </summary>
        public bool AllowBrowserDataFolderReset( out string browserCallerId ) {
            browserCallerId = string.Empty;
            return false;
        }
        #endregion

        #region private members
        /// <summary>
        /// Set by Browser_Crashed and never cleared, so a control handles a crash only once in its
        /// lifetime.
        /// </summary>
        private bool bBrowserCrashed;
        /// <summary>
        /// Set by Initialize after the saved zoom is applied.
        /// </summary>
        private bool bInitialized;
        #endregion

        #region public events
        /// <summary>
        /// Carries only the script message text, which is null when the incoming event arguments
        /// were null.
        /// </summary>
        public event EventHandler<string>   ReceivedMessage;
        /// <summary>
        /// Raised with empty EventArgs and this control as sender, before the base
        /// scripting-enabled handling runs.
        /// </summary>
        public event EventHandler           OnScriptingEnabled;
        #endregion
    }
}
