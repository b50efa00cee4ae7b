/*
 * Fills a new-version form from version properties, then shows it through the static ShowForm
 * delegate.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace iwForms {
    public partial class WVersionFormBuilder : WBaseFormBuilder {

        #region private methods
        /// <summary>
        /// DocID takes the profile's ID when the server is connected in direct mode, and its file
        /// path in any other mode. The shared save settings are applied only when a pre-save
        /// profile is present, while the common settings are always applied.
        /// </summary>
        private void SetVersionFormProperties( IWWeldaVoServer server, IWBaseFormProperties value ) {
            IWVersionFormProperties ff = value as IWVersionFormProperties;
            if ( ff != null && ff.PreSaveDocProfile != null ) {
                ( this.IWForm as IfiwNewVersionForm ).DocID = server.IsConnected == IWEnumConnectionMode.IWWeldaVoServerConnectionModeDirect ? ff.PreSaveDocProfile.ID : ff.PreSaveDocProfile.FilePath;
                this.SetBaseSaveFormProperties( server, value );
            }
            this.SetCommonFormProperties( value );
        }
        #endregion

        #region constructors
        public WVersionFormBuilder() {
        }
        #endregion

        #region public members
        /// <summary>
        /// A settable static delegate. It throws for a null server or properties and returns null
        /// when CreateForm gives no form; otherwise it returns the result of displaying the form.
        /// </summary>
        public static Func<IWWeldaVoServer, IWVersionFormProperties, object, IWFormReturnResults> ShowForm = ( server, properties, hWnd ) => {
            if ( server == null )
                throw new ArgumentNullException( "server" );
            if ( properties == null )
                throw new ArgumentNullException( "properties" );
            var b = new WVersionFormBuilder();
            IWFormServerList serverList;
            var form = b.CreateForm( server, properties, out serverList );
            if ( form != null ) {
                return b.DisplayForm( hWnd, serverList );
            }
            return null;
        };
        #endregion
    }
}
