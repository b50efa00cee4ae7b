using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The smart tags of a mailed PDF, kept in its metadata: an element holding one "properties"
    /// element a sender, as WMailFileProperties writes it (or one such element alone). A tag
    /// matches a sender who mailed the same document (id and library, in any case) under the
    /// same user id or e-mail address.
    /// </summary>
    public class SmartPDFDocTags
    {
        private readonly XElement _root;

        private SmartPDFDocTags(XElement root)
        {
            _root = root;
        }

        /// <summary>
        /// The tags of the XML; an XmlException when it is no XML.
        /// </summary>
        public static SmartPDFDocTags Create(string xml) => new SmartPDFDocTags(XElement.Parse(xml));

        public IEnumerable<IWMailFileProperties> Tags => Elements.Select(WMailFileProperties.FromXml).ToList();

        public bool FindMatch(IWMailFileProperties sender) => Elements.Any(e => Matches(WMailFileProperties.FromXml(e), sender));

        public void RemoveAllMatches(IWMailFileProperties sender)
        {
            foreach (XElement element in Elements.Where(e => Matches(WMailFileProperties.FromXml(e), sender)).ToList())
            {
                if (element == _root)
                    _root.RemoveAttributes();
                else
                    element.Remove();
            }
        }

        /// <summary>
        /// The tags as XML, in the form they were read.
        /// </summary>
        public override string ToString() => _root.ToString(SaveOptions.DisableFormatting);

        private IEnumerable<XElement> Elements => _root.Name == "properties"
            ? (_root.HasAttributes ? new[] { _root } : new XElement[0])
            : _root.Elements("properties");

        private static bool Matches(IWMailFileProperties tag, IWMailFileProperties sender)
        {
            bool Same(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            return sender != null && Same(tag.DocumentId, sender.DocumentId) && Same(tag.Database, sender.Database)
                && (Same(tag.SenderId, sender.SenderId) || Same(tag.SenderEmail, sender.SenderEmail));
        }
    }
}
