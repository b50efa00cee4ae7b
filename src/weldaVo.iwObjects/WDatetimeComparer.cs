/*
 * Sorts documents or workspaces newest first for list and grid views. Two workspaces are ordered
 * by ActivityDate. Two documents are ordered by checkout_date if both are checked out, and by
 * EditDate otherwise. An item that is not a document goes before a document. Two items that are
 * neither documents nor both workspaces compare equal.
 */
using weldaVo.IWInterfaces;
using System;
using System.Collections;
using System.Globalization;

namespace weldaVo.iwObjects
{
    public class WDatetimeComparer : IComparer
    {
        #region implemantation IComparer compare

        /// <summary>
        /// Its culture only affects string comparisons. Dates are compared through their own
        /// ordering, and Comparer puts null before any value.
        /// </summary>
        private Comparer _comparer = new Comparer(CultureInfo.CurrentCulture);

        public Int32 Compare(Object x, Object y)
        {
            // dependent to data bind to listview / datagrip
            var wdoc1 = x as IWDocument;
            var wdoc2 = y as IWDocument;
            if (wdoc1 == null && wdoc2 == null)
            {
                var ws1 = x as IWWorkspace;
                var ws2 = y as IWWorkspace;

                if (ws1 != null && ws2 != null)
                    return _comparer.Compare(ws2.ActivityDate, ws1.ActivityDate);
                else
                    return 0;
            }

            // Only x failed the document cast here, so x goes first.
            if (wdoc1 == null)
                return -1;
            if (wdoc2 == null)
                return 1;

            if(wdoc1.IsCheckedOut && wdoc2.IsCheckedOut)
            {
                return _comparer.Compare(wdoc2.checkout_date, wdoc1.checkout_date);
            }
            // descending order
            return _comparer.Compare(wdoc2?.EditDate, wdoc1?.EditDate);
        }
        #endregion

    }
}
