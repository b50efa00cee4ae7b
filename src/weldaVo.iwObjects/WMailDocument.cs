/*
 * Keeps one XML root in the alternate data stream PropertiesStream of a mailed file, whose
 * "properties" children record which document each sender mailed, matched by sender e-mail without
 * regard to case. ReadAll parses that stream for the reader, the remover and PrepareMailFile. It
 * also writes footer text straight into the zip package of a Word Open XML file: EditDocx rewrites
 * the existing footer parts, or with addMissing builds a footer part, its relationship, its
 * content type and a section reference, each part swapped through Read and Write.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A document as it is mailed: the footer with its name written into its Word file, and the
    /// properties that tell who mailed which document, kept with the mailed file in its stream
    /// "weldavo.mail" (one "properties" element a sender).
    /// </summary>
    public partial class WMailDocument : WDocument
    {
        /// <summary>
        /// Shared with PrepareMailFile, so both write the same stream of the file.
        /// </summary>
        internal const string PropertiesStream = "weldavo.mail";
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace Rels = "http://schemas.openxmlformats.org/package/2006/relationships";
        private static readonly XNamespace Types = "http://schemas.openxmlformats.org/package/2006/content-types";
        /// <summary>
        /// The relationship Type that marks a target in document.xml.rels as a footer part.
        /// </summary>
        private const string FooterType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footer";

        public WMailDocument(WDocument document)
        {
            // CopyFrom copies the declared fields of each type the source is an instance of and
            // gives this copy its own profile, so changing it leaves the source's attributes
            // alone.
            CopyFrom(document);
            FilePath = document.FilePath;
        }

        /// <summary>
        /// Writes the footer text over the text of the first paragraph of each footer of the Word
        /// (.docx) file; false when the file has no footer or is no Word file.
        /// </summary>
        public static bool UpdateFooter(string filePath, string footer) => EditDocx(filePath, footer, false);

        /// <summary>
        /// As UpdateFooter, but a Word file without a footer gets one with the footer text.
        /// </summary>
        public static bool AutoFooter(string filePath, string footer) => EditDocx(filePath, footer, true);

        /// <summary>
        /// The properties of the mailed file for the sender's e-mail address, or null.
        /// </summary>
        public static IWMailFileProperties ReadMailFileWProperties(string filePath, string senderEmail)
        {
            // Null when the file is missing or its stream is empty, blank or not XML; with several
            // elements for one sender, the first one wins.
            return ReadAll(filePath)?.Elements("properties").Select(WMailFileProperties.FromXml)
                .FirstOrDefault(p => string.Equals(p.SenderEmail, senderEmail, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Removes the properties of the sender from the mailed file (the stream goes when none is
        /// left); the properties removed, or null when the file had none of the sender.
        /// </summary>
        public static IWMailFileProperties RemoveMailFileWProperties(string filePath, string senderEmail)
        {
            XElement all = ReadAll(filePath);
            IWMailFileProperties removed = ReadMailFileWProperties(filePath, senderEmail);
            // A match means ReadAll parsed the stream above, so all is set from here on.
            if (removed == null)
                return null;
            // Every element of the sender goes, not only the one returned.
            all.Elements("properties").Where(e => string.Equals((string)e.Attribute("senderemail"), senderEmail, StringComparison.OrdinalIgnoreCase)).Remove();
            if (all.HasElements)
                WADSManager.WriteAlternateStream(filePath, PropertiesStream, all.ToString(SaveOptions.DisableFormatting), true);
            else
                WADSManager.RemoveAlternateStream(filePath, PropertiesStream);
            return removed;
        }

        private static XElement ReadAll(string filePath)
        {
            string text = FileUtil.FileExists(filePath) == 1 ? WADSManager.ReadAlternateStream(filePath, PropertiesStream)?.ToString() : null;
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return XElement.Parse(text);
            }
            catch (System.Xml.XmlException ex)
            {
                // Unparseable text counts as no properties; PrepareMailFile then starts a new
                // root, so its next write replaces that text.
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, filePath);
                return null;
            }
        }

        private static bool EditDocx(string filePath, string footer, bool addMissing)
        {
            string extension = Path.GetExtension(filePath ?? string.Empty).ToLowerInvariant();
            // Only these extensions, compared without case, are taken as Word packages; the zip is
            // then edited in place.
            if (FileUtil.FileExists(filePath) != 1 || (extension != ".docx" && extension != ".docm" && extension != ".dotx"))
                return false;
            using (var zip = ZipFile.Open(filePath, ZipArchiveMode.Update))
            {
                // Listed first so that Write's delete and create do not change the entries being
                // looped over; this takes word/footer1.xml, word/footer2.xml and any other name
                // with that start.
                var footers = zip.Entries.Where(e => e.FullName.StartsWith("word/footer", StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (ZipArchiveEntry entry in footers)
                {
                    XDocument part = Read(entry);
                    // Only the first paragraph in document order is rewritten; a footer part
                    // without one gets an empty paragraph at its root.
                    XElement paragraph = part.Descendants(W + "p").FirstOrDefault();
                    if (paragraph == null)
                        part.Root.Add(paragraph = new XElement(W + "p"));
                    // Removing the direct runs drops their text and formatting but keeps the
                    // paragraph's own properties.
                    paragraph.Elements(W + "r").Remove();
                    paragraph.Add(Run(footer));
                    Write(zip, entry.FullName, part);
                }
                // Existing footers give true, no footers without addMissing give false, and no
                // footers with addMissing go on to build one.
                if (footers.Count > 0 || !addMissing)
                    return footers.Count > 0;

                Write(zip, "word/footer1.xml", new XDocument(new XElement(W + "ftr", new XAttribute(XNamespace.Xmlns + "w", W),
                    new XElement(W + "p", Run(footer)))));
                XDocument rels = Read(zip.GetEntry("word/_rels/document.xml.rels"));
                // The id counts the relationships present, so a part with seven gets rIdFooter7.
                string id = "rIdFooter" + rels.Root.Elements().Count().ToString(CultureInfo.InvariantCulture);
                rels.Root.Add(new XElement(Rels + "Relationship", new XAttribute("Id", id), new XAttribute("Type", FooterType), new XAttribute("Target", "footer1.xml")));
                Write(zip, "word/_rels/document.xml.rels", rels);
                XDocument types = Read(zip.GetEntry("[Content_Types].xml"));
                types.Root.Add(new XElement(Types + "Override", new XAttribute("PartName", "/word/footer1.xml"),
                    new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.footer+xml")));
                Write(zip, "[Content_Types].xml", types);
                XDocument document = Read(zip.GetEntry("word/document.xml"));
                XElement body = document.Root.Element(W + "body");
                // The last body-level section properties belong to the final section; one is added
                // when the body has none.
                XElement section = body.Elements(W + "sectPr").LastOrDefault();
                if (section == null)
                    body.Add(section = new XElement(W + "sectPr"));
                // AddFirst puts the reference ahead of the other section settings, where footer
                // references go; type default applies it to the section's ordinary pages.
                section.AddFirst(new XElement(W + "footerReference", new XAttribute(W + "type", "default"), new XAttribute(R + "id", id)));
                Write(zip, "word/document.xml", document);
                return true;
            }
        }

        /// <summary>
        /// xml:space preserve keeps leading and trailing spaces of the footer text.
        /// </summary>
        private static XElement Run(string text) =>
            new XElement(W + "r", new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text));

        private static XDocument Read(ZipArchiveEntry entry)
        {
            using (var stream = entry.Open())
                return XDocument.Load(stream);
        }

        private static void Write(ZipArchive zip, string name, XDocument part)
        {
            // Deleting and recreating the entry leaves no bytes of a longer old part behind.
            zip.GetEntry(name)?.Delete();
            using (var stream = zip.CreateEntry(name).Open())
                part.Save(stream);
        }
    }

    /// <summary>
    /// Who mailed which document and when, as kept with a mailed file.
    /// </summary>
    public class WMailFileProperties : IWMailFileProperties
    {
        public string DocumentId { get; set; }

        public string Database { get; set; }

        public string SenderId { get; set; }

        public string SenderEmail { get; set; }

        public DateTime LastModified { get; set; }

        /// <summary>
        /// Null fields become empty attributes, and LastModified is written in UTC in the
        /// round-trip format, so FromXml reads it back as the same instant.
        /// </summary>
        public string ToXml() => new XElement("properties",
            new XAttribute("documentid", DocumentId ?? string.Empty), new XAttribute("database", Database ?? string.Empty),
            new XAttribute("senderid", SenderId ?? string.Empty), new XAttribute("senderemail", SenderEmail ?? string.Empty),
            new XAttribute("lastmodified", LastModified.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))).ToString(SaveOptions.DisableFormatting);

        /// <summary>
        /// Missing attributes give null; a missing or unreadable lastmodified gives
        /// DateTime.MinValue, and a parsed time comes back as UTC.
        /// </summary>
        public static WMailFileProperties FromXml(XElement element) => new WMailFileProperties
        {
            DocumentId = (string)element.Attribute("documentid"),
            Database = (string)element.Attribute("database"),
            SenderId = (string)element.Attribute("senderid"),
            SenderEmail = (string)element.Attribute("senderemail"),
            LastModified = DateTime.TryParse((string)element.Attribute("lastmodified"), CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime time) ? time : DateTime.MinValue,
        };
    }
}
