using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Where pages go into a PDF: before or after (Location) its first page, its last page or
    /// page PageNo of its Pages pages.
    /// </summary>
    public interface IWInsertPages
    {
        /// <summary>
        /// The name of the PDF the pages go into.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// The number of pages of the PDF.
        /// </summary>
        int Pages { get; set; }

        /// <summary>
        /// The page the pages go before or after, when PageNth is set.
        /// </summary>
        int PageNo { get; set; }

        bool FirstPage { get; set; }

        bool LastPage { get; set; }

        bool PageNth { get; set; }

        /// <summary>
        /// 0: before the page; 1: after it.
        /// </summary>
        int Location { get; set; }
    }

    /// <summary>
    /// The dialog that asks where pages go into a PDF.
    /// </summary>
    public interface IWInsertPagesForm
    {
        DialogResult ShowForm();

        void DisposeForm();
    }
}
