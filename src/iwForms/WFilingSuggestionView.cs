using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System;
using System.Windows.Forms;

namespace iwForms
{
    public class WFilingSuggestionView : WorkspaceSearchView
    {
        #region Constructors
        public WFilingSuggestionView()
        {
        }
        #endregion

        /// <summary>
        /// Raises the <b>Load</b> event.
        /// </summary>
        /// <param name="e"></param>
        /// <remarks>
        /// <para>Refer to related Windows Forms document for overriding this method.</para>
        /// </remarks>
        protected override void OnLoad(EventArgs e)
        {
            // Base loading runs first, so the sorting settings below override whatever it
            // configured.
            base.OnLoad(e);

            //Disable sorting for this form as the required matters to be shown should be in 'similarity' order
            // Empty out the sortable index and sort
            this.treeListView1.Sorting = SortOrder.None;
            this.treeListView1.ListViewItemSorter = null;
            this.treeListView1.Items.Sortable = false;
            this.treeListView1.Items.SortOrderRecursively = SortOrder.None;
        }

        #region load custom filing suggestion form
        /// <summary>
        /// Replaceable factory. A form loaded from a plugin takes precedence, and this view is used
        /// only when none is found.
        /// </summary>
        public static Func<IWWorkspaceSearchView> CreateInstance { get; set; } = new Func<IWWorkspaceSearchView>(() =>
        {
            IWWorkspaceSearchView form = WUIPluginLoader.Load<IfiwFilingSuggestionForm>();
            if (form == null)
            {
                form = new WFilingSuggestionView();
            }
            return form;
        });
        #endregion
    }
}
