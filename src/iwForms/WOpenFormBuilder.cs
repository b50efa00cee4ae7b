using System;
using weldaVo.IWInterfaces;
using System.Windows.Forms;
using weldaVo.Utilities;

namespace iwForms
{
    /// <summary>
    /// Wraps a raw handle as an IWin32Window for use as a dialog owner. Handle is implemented
    /// explicitly, so it is reached only through the interface.
    /// </summary>
    public class WindowToken : IWin32Window
    {
        private readonly IntPtr _hWnd;

        public WindowToken(IntPtr hWnd)
        {
            _hWnd = hWnd;
        }

        IntPtr IWin32Window.Handle
        {
            get { return _hWnd; }
        }
    }

    /// <summary>
    /// A concrete builder for <see cref="weldaVo.IWInterfaces.IfiwOpenForm"/>.
    /// </summary>
    public partial class WOpenFormBuilder : WBaseFormBuilder
    {
        #region Constructors

        public WOpenFormBuilder()
        {
        }
        #endregion

        /// <summary>
        /// IWForm must implement both IfiwFileOpenForm and IfbaseBrowseForm. Multiselect is on only
        /// for FileCopyMulti.
        /// </summary>
        private void SetOpenFormProperties(IWBaseFormProperties value)
        {
            (IWForm as IfiwFileOpenForm).Multiselect = value.SelectionType == IWEnumSelectionType.FileCopyMulti;

            IWOpenFormProperties openFormProperties = value as IWOpenFormProperties;

            // Filters apply only when the properties are IWOpenFormProperties with a non-null
            // filter list.
            if (openFormProperties != null && openFormProperties.DocumentTypeFilters != null)
            {
                (IWForm as IfbaseBrowseForm).DocumentTypeFilters = openFormProperties.DocumentTypeFilters;

                // An index outside 0 to Count-1 leaves the selected type unchanged. Example: with
                // 3 filters, index 1 is stored as "1", and index 3 is ignored.
                if (openFormProperties.SelectedFilterIndex >= 0 && openFormProperties.SelectedFilterIndex < (IWForm as IfbaseBrowseForm).DocumentTypeFilters.Count)
                    (IWForm as IfbaseBrowseForm).SelectedType = openFormProperties.SelectedFilterIndex.ToString();
            }

            // Common properties are applied last.
            SetCommonFormProperties(value);
        }

        /// <summary>
        /// Creates and shows a Open Form to allow the user to browse through the selected Server folders
        /// and select a file for opening.
        /// </summary>
        /// <param name="server">Connection to the weldaVo Work server to browse for files to open.</param>
        /// <param name="open_form_properties">Properties that affect the appearance and behaviour of
        /// this form.</param>
        /// <param name="hParent">Windows Handle of the parent control of this form (if applicable).
        /// </param>
        /// <returns>
        /// A WFormReturnResults object that contains information about the file or folder selected
        /// by the user.
        /// </returns>
        public static Func<IWWeldaVoServer, IWOpenFormProperties, object, IWFormReturnResults> ShowForm = new Func<IWWeldaVoServer, IWOpenFormProperties, object, IWFormReturnResults>((server, properties, hWnd) =>
        {
            if (server == null) { throw new ArgumentNullException(nameof(server)); }

            if (properties == null) { throw new ArgumentNullException(nameof(properties)); }

            var builder = new WOpenFormBuilder();

            // If CreateForm returns null, nothing is shown and null is returned.
            var form = builder.CreateForm(server, properties, out var hFormServer);
            if (form != null)
            {
                return builder.DisplayForm(hWnd, hFormServer);
            }

            return null;
        });
    }
}
