/*
 * Builds a preloaded browser of the kind chosen when the factory is constructed. Create asks the
 * matching class's replaceable CreateInstance delegate for the object, so each call returns a new
 * browser rather than a cached one.
 */
using System;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;

namespace iwForms {
    public class WPreloadedBrowserFactory {
        public enum EPreloadedBrowserType {
            Unknown,
            FilePicker,
            WorkPane
        };

        protected EPreloadedBrowserType BrowserType { get; set; }

        public WPreloadedBrowserFactory( EPreloadedBrowserType t ) {
            this.BrowserType = t;
        }

        /// <summary>
        /// FilePicker and WorkPane are the only kinds handled; Unknown and any other value throw
        /// instead of returning null.
        /// </summary>
        public IWPreloadedBrowser Create() {
            IWPreloadedBrowser ret = null;
            switch ( this.BrowserType ) {
                case EPreloadedBrowserType.FilePicker:
                    weldaVo.Utilities.Log.Debug( "create new instance of WPreloadedFilePicker" );
                    ret = WPreloadedFilePicker.CreateInstance();
                    break;
                case EPreloadedBrowserType.WorkPane:
                    weldaVo.Utilities.Log.Debug( "create new instance of WPreloadedWorkPane" );
                    ret = WPreloadedWorkPane.CreateInstance();
                    break;
                default:
                    throw new NotImplementedException( string.Format( "un-supported type: {0}", this.BrowserType ) );
            }
            return ret;
        }
    }
}
