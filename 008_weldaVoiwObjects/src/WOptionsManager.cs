using System.IO;
using System.Xml.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Reads the client options: one element a section, holding one element an option, as
    /// &lt;options&gt;&lt;common&gt;&lt;OpenAsReadOnlyTypes&gt;MIME&lt;/OpenAsReadOnlyTypes&gt;&lt;/common&gt;&lt;/options&gt;.
    /// </summary>
    public static class WOptionsManager
    {
        private class WOptions : IWOptions
        {
            public XElement Root;
        }

        /// <summary>
        /// The options of the file; none when it is missing.
        /// </summary>
        public static IWOptions Load(string fileName)
        {
            return new WOptions { Root = File.Exists(fileName) ? XDocument.Load(fileName).Root : new XElement("options") };
        }

        public static string GetOptionValue(IWOptions options, string section, string name, string defaultValue)
        {
            return (string)(options as WOptions)?.Root.Element(section)?.Element(name) ?? defaultValue;
        }
    }
}
