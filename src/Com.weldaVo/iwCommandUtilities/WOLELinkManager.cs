using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// The links of an Excel workbook (.xlsx, .xlsm) to other files: the targets its external
    /// links name.
    /// </summary>
    public class WOLELinkManager
    {
        public WOLELinkManager(IWDocument wDocument, string filePath)
        {
            WDocument = wDocument;
            FilePath = filePath;
        }

        public IWDocument WDocument { get; }

        public string FilePath { get; }

        /// <summary>
        /// The targets of the workbook's external links, one a line; empty for none or another file.
        /// </summary>
        public string GetLinksFromFile()
        {
            string extension = Path.GetExtension(FilePath ?? string.Empty).ToLowerInvariant();
            if (FileUtil.FileExists(FilePath) != 1 || (extension != ".xlsx" && extension != ".xlsm"))
                return string.Empty;
            try
            {
                using (var zip = ZipFile.OpenRead(FilePath))
                {
                    var targets = zip.Entries.Where(e => e.FullName.StartsWith("xl/externalLinks/_rels/") && e.FullName.EndsWith(".rels"))
                        .SelectMany(e =>
                        {
                            using (var stream = e.Open())
                                return XDocument.Load(stream).Root.Elements().Select(r => (string)r.Attribute("Target")).ToList();
                        });
                    return string.Join("\n", targets.Where(t => !string.IsNullOrEmpty(t)));
                }
            }
            catch (InvalidDataException ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, FilePath);
                return string.Empty;
            }
        }
    }
}
