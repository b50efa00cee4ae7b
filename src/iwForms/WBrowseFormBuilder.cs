/*
 * Browse-form builder whose static ShowForm delegate runs the whole flow in one call. It checks
 * its arguments, creates a fresh builder, lets CreateForm build the form and server list, then
 * DisplayForm shows the form and returns the results.
 */
using System;
using weldaVo.IWInterfaces;

namespace iwForms
{
    public partial class WBrowseFormBuilder : WBaseFormBuilder
    {
        public WBrowseFormBuilder()
        {
        }

        /// <summary>
        /// IWForm must already be an IfiwBrowseForm, otherwise the cast yields null and setting
        /// Multiselect throws. Multiselect is true only for iwSelection_MULTIPLE.
        /// </summary>
        private void SetBrowseFormProperties(IWBaseFormProperties value)
        {
            (IWForm as IfiwBrowseForm).Multiselect = (value.SelectionType == IWEnumSelectionType.iwSelection_MULTIPLE);
            SetCommonFormProperties(value);
        }
        public static Func<IWWeldaVoServer, IWBaseFormProperties, object, IWFormReturnResults> ShowForm =
            new Func<IWWeldaVoServer, IWBaseFormProperties, object, IWFormReturnResults>(
            (server, properties, hWnd) =>
            {
                if (server == null)
                {
                    throw new ArgumentNullException("server");
                }

                if (properties == null)
                {
                    throw new ArgumentNullException("properties");
                }

                var builder = new WBrowseFormBuilder();
                IWFormServerList serverList = null;
                // When CreateForm returns null, the delegate returns null without showing
                // anything.
                var form = builder.CreateForm(server, properties, out serverList);
                if (form != null)
                {
                    return builder.DisplayForm(hWnd, serverList);
                }

                return null;
            });
    }
}
