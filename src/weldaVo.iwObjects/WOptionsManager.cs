using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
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

        /// <summary>
        /// The option as a flag: true/false, or a number (0 is false); the default when it is
        /// missing or neither.
        /// </summary>
        public static bool GetOptionValueAsBoolean(IWOptions options, string section, string name, bool defaultValue)
        {
            string value = GetOptionValue(options, section, name, null)?.Trim();
            if (bool.TryParse(value, out bool flag))
                return flag;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                return number != 0;
            return defaultValue;
        }

        /// <summary>
        /// The option as a whole number; the default when it is missing or not a number.
        /// </summary>
        public static int GetOptionValueAsInt(IWOptions options, string section, string name, int defaultValue)
        {
            string value = GetOptionValue(options, section, name, null)?.Trim();
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : defaultValue;
        }

        /// <summary>
        /// The elements inside the option, each read as the object of this namespace its name
        /// names (as &lt;WDocumentTypeFilter&gt;&lt;Name&gt;Word&lt;/Name&gt;&lt;Types&gt;*.docx&lt;/Types&gt;&lt;/WDocumentTypeFilter&gt;);
        /// an element of no such type is left out; null when the option is missing.
        /// </summary>
        public static ArrayList GetOptionInnerXMLObjects(IWOptions options, string section, string name)
        {
            XElement option = (options as WOptions)?.Root.Element(section)?.Element(name);
            if (option == null)
                return null;
            var objects = new ArrayList();
            foreach (XElement element in option.Elements())
            {
                var type = typeof(WOptionsManager).Assembly.GetType(typeof(WOptionsManager).Namespace + "." + element.Name.LocalName);
                if (type != null)
                {
                    using (var reader = element.CreateReader())
                        objects.Add(new XmlSerializer(type).Deserialize(reader));
                }
            }
            return objects;
        }

        /// <summary>
        /// 1 when the options keep old versions unchanged (common, PreserveOldVersion = Y): an
        /// older version is not edited in place but a copy of it is taken; else 0.
        /// </summary>
        public static int GetPreserveOldVersionInfo(IWOptions options)
        {
            return GetOptionValueAsBoolean(options, "common", "PreserveOldVersion", false) ? 1 : 0;
        }
    }

    /// <summary>
    /// A document type filter of a picker, as the options name it: the name shown and the file
    /// types ("*.docx;*.doc").
    /// </summary>
    public class WDocumentTypeFilter
    {
        public string Name { get; set; }

        public string Types { get; set; }
    }
}
