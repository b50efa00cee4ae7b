/*
 * Fills a save form from save properties before it is shown. The static ShowForm delegate checks
 * its arguments, creates the form and displays it. SetSaveFormProperties first makes sure a
 * pre-save document profile exists, because the steps after it read that profile. It then sets the
 * suggested file name, an extra button, the profile's file path and the shared save settings.
 */
using weldaVo.IWInterfaces;
using System;
using System.IO;
using weldaVo.iwObjects;
using weldaVo.Utilities;
namespace iwForms {
    public partial class WSaveFormBuilder : WBaseFormBuilder {
        #region private methods
        /// <summary>
        /// When the properties are not save-form properties, only the common settings are applied.
        /// </summary>
        private void SetSaveFormProperties( IWWeldaVoServer server, IWBaseFormProperties value ) {
            IWSaveFormProperties sf = value as IWSaveFormProperties;
            if ( sf != null ) {
                if ( sf.PreSaveDocProfile == null ) {
                    sf.PreSaveDocProfile = new weldaVo.iwObjects.WDocument();
                }

                this.SetFileSaveName( sf );
                this.SetButtons( sf );
                this.UpdatePreSaveDocProfilePath( sf );
                this.SetBaseSaveFormProperties( server, sf );
            }
            this.SetCommonFormProperties( value );
        }

        /// <summary>
        /// Adds a button only when NewButton has text.
        /// </summary>
        private void SetButtons( IWSaveFormProperties saveProperties ) {
            if ( !string.IsNullOrEmpty( saveProperties.NewButton ) ) {
                ( this.IWForm as IfbaseBrowseForm ).Buttons.Add( saveProperties.NewButton );
            }
        }

        /// <summary>
        /// Falls back to the local file name only when the profile has no path yet.
        /// </summary>
        private void UpdatePreSaveDocProfilePath( IWSaveFormProperties saveProperties ) {
            if ( string.IsNullOrEmpty( saveProperties.PreSaveDocProfile.FilePath ) )
                saveProperties.PreSaveDocProfile.FilePath = saveProperties.LocalFileName;
        }

        /// <summary>
        /// The suggested name comes from SaveFileName first, then from the profile's Description,
        /// and otherwise from the local file. For a local file report.docx that FileUtil.FileExists
        /// reports as 1, the suggested name is report. If none of these applies, the form's name is
        /// left unchanged.
        /// </summary>
        private void SetFileSaveName( IWSaveFormProperties saveProperties ) {
            if ( !string.IsNullOrEmpty( saveProperties.SaveFileName ) ) {
                ( this.IWForm as IfiwFileSaveForm ).SavedFileName = saveProperties.SaveFileName;
            } else if ( !string.IsNullOrEmpty( saveProperties.PreSaveDocProfile.Description ) ) {
                ( this.IWForm as IfiwFileSaveForm ).SavedFileName = saveProperties.PreSaveDocProfile.Description;
            } else {
                if ( !string.IsNullOrEmpty( saveProperties.LocalFileName ) && FileUtil.FileExists( saveProperties.LocalFileName ) == 1 ) {
                    ( this.IWForm as IfiwFileSaveForm ).SavedFileName = System.IO.Path.GetFileNameWithoutExtension( saveProperties.LocalFileName );
                }
            }
        }
        #endregion

        #region constructors
        public WSaveFormBuilder() {
        }
        #endregion

        #region public static members
        /// <summary>
        /// A settable static delegate, so the display path can be replaced. It throws for a null
        /// server or properties and returns null when CreateForm gives no form.
        /// </summary>
        public static Func<IWWeldaVoServer, IWSaveFormProperties, object, IWFormReturnResults> ShowForm = ( server, properties, hWnd ) => {
            if ( server == null )
                throw new ArgumentNullException( "server" );
            if ( properties == null )
                throw new ArgumentNullException( "properties" );
            var b = new WSaveFormBuilder();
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
