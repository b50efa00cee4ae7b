using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Where pages go into a PDF, as the insert pages dialog shows and changes it.
    /// </summary>
    public class WInsertPages : IWInsertPages
    {
        public string FileName { get; set; }

        public int Pages { get; set; }

        public int PageNo { get; set; }

        public bool FirstPage { get; set; }

        public bool LastPage { get; set; }

        public bool PageNth { get; set; }

        public int Location { get; set; }
    }
}
