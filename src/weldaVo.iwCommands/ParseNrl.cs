/*
 * Reads a link file whose first line is a server name and whose next line is an object moniker,
 * and turns the moniker into a database name, a link type and a LinkObject. Parse reads the file,
 * checks both lines are present, and then passes the moniker to ParseMonikerValue. It then reads
 * the same file a second time as an INI file through ParseIniSections. ParseFromMoniker and
 * ParseMoniker skip the file and parse a moniker string directly. All of these methods write into
 * the same instance properties, so a later call overwrites what an earlier one set.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    public class ParseNrl
    {
        /// <summary>
        /// Unknown (0) is the default, and LinkType keeps it until ParseMonikerValue meets a
        /// document, folder, tab, documentsearchfolder or page segment.
        /// </summary>
        public enum NrlType
        {
            Unknown = 0,
            Document = 1,
            Folder = 2,
            Workspace = 3
        }

        public ParseNrl.NrlType LinkType { get; set; }
        public IWObject LinkObject { get; set; }

        /// <summary>
        /// Returns false only for a null or empty moniker. A moniker without the expected prefix
        /// makes ParseMonikerValue throw rather than return false.
        /// </summary>
        public bool ParseFromMoniker(string moniker)
        {
            if(string.IsNullOrEmpty(moniker))
            {
                Log.Error("The object moniker is missing");
                return false;
            }
            ParseMoniker(moniker);
            return true;
        }

        public bool ParseMoniker(string moniker)
        {
            if(string.IsNullOrEmpty(moniker))
            {
                Log.Error("The object moniker is missing");
                return false;
            }

            ParseMonikerValue(moniker);
            return true;
        }

        /// <summary>
        /// Only the first 1024 bytes of the file are examined. Returns false if fewer than 3 bytes
        /// were read, or if the server or moniker line is empty. Otherwise it returns the result of
        /// ParseIniSections.
        /// </summary>
        public bool Parse(string filePath)
        {
            string monikerValue = string.Empty;
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            using (var sr = IWorkFileStream.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                var bBuf = new byte[1024];
                var readCnt = sr.Read(bBuf, 0, 1024);
                if(readCnt < 3)
                {
                    Log.Error(string.Format("nrl parser encountered invalid file content in {0}", filePath));
                    return false;
                }
                var inStr = string.Empty;
                // A leading 0xFF 0xFE is the UTF-16 little-endian byte order mark. It is skipped,
                // and the rest of the buffer is decoded as UTF-16.
                if (bBuf[0] == 0xff && bBuf[1] == 0xfe)
                {
                    inStr = System.Text.Encoding.Unicode.GetString(bBuf, 2, bBuf.Length - 2);
                }
                else
                {
                    inStr = System.Text.Encoding.UTF7.GetString(bBuf);
                }
                char[] crlf = { '\r', '\n' };
                // The server name is the text before the first CR or LF.
                int pos = inStr.IndexOfAny(crlf);
                if (pos != -1)
                {
                    Server = inStr.Substring(0, pos).Trim();
                    int ndlpos = inStr.IndexOfAny(crlf, pos + 1);
                    // A difference of 1 means pos and ndlpos are the CR and LF of one CRLF pair,
                    // so the search moves on to the break that ends the moniker line. For
                    // "SRV\r\nMON\r\n", pos=3 and ndlpos=4, and the next search finds 8.
                    if (ndlpos != -1 && (ndlpos - pos) <= 1)
                        ndlpos = inStr.IndexOfAny(crlf, ndlpos + 1);
                    if (ndlpos == -1)
                    {
                        // With no second line break, the moniker runs to the end of the buffer.
                        // TrimEnd('\0') removes the zero padding left in the unfilled part of the
                        // 1024-byte buffer, and Trim removes the leading LF that the substring
                        // keeps after a CRLF.
                        monikerValue = inStr.Substring(pos + 1).TrimEnd('\0').Trim();
                    }
                    else
                    {
                        monikerValue = inStr.Substring(pos + 1, ndlpos - pos - 1).TrimEnd('\0').Trim();
                    }
                }
            }
            // Server is checked after the using block, so an input with no line break at all,
            // which never assigns Server, also fails here.
            if (string.IsNullOrEmpty(Server))
            {
                Log.Error(string.Format("server name is missing in nrl file {0}", filePath));
                return false;
            }
            if (string.IsNullOrEmpty(monikerValue))
            {
                Log.Error(string.Format("object moniker is missing in nrl file {0}", filePath));
                return false;
            }

            // Can throw ArgumentOutOfRangeException if the moniker lacks the prefix or has a
            // malformed segment, so Parse does not always return a bool.
            ParseMonikerValue(monikerValue);

            // Get additional information from ini
            return ParseIniSections(filePath);
        }

        /// <summary>
        /// The only key acted on is latest in section version, with names compared
        /// case-insensitively. A value of Y or y sets AlwaysLatestVersion to 1, and any other value
        /// sets it to 0. A null section list counts as success, and the method always returns true.
        /// </summary>
        protected virtual bool ParseIniSections(string input)
        {
            var iniFile = IniFile.CreateInstance();
            iniFile.Path = input;
            var sections = iniFile.IniReadSections();
            if(sections == null)
            {
                return true;
            }
            foreach(var section in sections)
            {
                if (!string.IsNullOrEmpty(section))
                {
                    var keys = iniFile.IniReadKeys(section);
                    if(keys != null)
                    {
                        foreach (var key in keys)
                        {
                            if (!string.IsNullOrEmpty(key))
                            {
                                var value = iniFile.IniReadValue(section, key);
                                if (string.Compare(section, "version", true) == 0 && string.Compare(key, "latest", true) == 0)
                                {
                                    AlwaysLatestVersion = string.Compare(value, "Y", true) == 0 ? 1 : 0;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Splits the moniker on '!' and handles each recognised segment prefix. Each segment has
        /// to split on ':' into exactly 3 parts, so it needs a trailing colon, for example
        /// "database:DB:". Segments it does not recognise are ignored.
        /// </summary>
        protected virtual void ParseMonikerValue(string moniker)
        {
            Log.TraceEnter();
            if (string.IsNullOrEmpty(moniker))
            {
                throw new System.ArgumentNullException("moniker", "missing moniker");
            }
            // The prefix test ignores case, so "!NRTDMS:" passes as well.
            if (!moniker.StartsWith("!nrtdms:", System.StringComparison.InvariantCultureIgnoreCase))
            {
                throw new System.ArgumentOutOfRangeException( "moniker", "invalid moniker" );
            }

            string docNumber = string.Empty;
            string docVersion = string.Empty;
            string folderID = string.Empty;
            // Because the moniker starts with '!', the first split element is empty and is
            // skipped.
            var monikerSegments = moniker.Split('!');
            foreach (var segment in monikerSegments)
            {
                if (string.IsNullOrEmpty(segment))
                {
                    continue;
                }

                var segment_lower = segment.ToLowerInvariant();
                if(segment_lower.StartsWith("session:"))
                {
                    // The session segment is only checked for shape. Its value is not kept.
                    if(segment.Split(':').Length != 3)
                    {
                        throw new System.ArgumentOutOfRangeException( 
                            string.Format("invalid session entry in moniker {0}", moniker));
                    }
                }
                else if(segment_lower.StartsWith("database:"))
                {
                    var subSegment = segment.Split(':');
                    if (subSegment.Length != 3)
                    {
                        throw new System.ArgumentOutOfRangeException(
                            string.Format("invalid database entry in moniker {0}", moniker));
                    }
                    Database = subSegment[1];
                }
                else if(segment_lower.StartsWith("document:"))
                {
                    var docSegment = segment.Split(':');
                    if(docSegment.Length != 3)
                    {
                        throw new System.ArgumentOutOfRangeException(
                            string.Format("invalid document entry in moniker {0}", moniker));
                    }
                    // The middle part must be "number,version". For "document:123,4:", docNumber
                    // is "123" and docVersion is "4".
                    var docSubSegment = docSegment[1].Split(',');
                    if(docSubSegment.Length != 2)
                    {
                        throw new System.ArgumentOutOfRangeException(
                            string.Format("invalid document entry in moniker {0}", moniker));
                    }
                    docNumber = docSubSegment[0];
                    docVersion = docSubSegment[1];
                    LinkType = ParseNrl.NrlType.Document;
                }
                else if(segment_lower.StartsWith("folder:"))
                {
                    var folderSegment = segment.Split(':');
                    if(folderSegment.Length != 3)
                    {
                        throw new System.ArgumentOutOfRangeException(
                            string.Format("invalid container entry in moniker {0}", moniker));
                    }
                    var folderSubSegment = folderSegment[1].Split(',');
                    if(folderSubSegment.Length != 2)
                    {
                        throw new System.ArgumentOutOfRangeException(
                            string.Format("invalid container entry in moniker {0}", moniker));
                    }
                    // Of the "x,y" pair, only the second value becomes the folder ID. For
                    // "folder:5,77:", folderID is "77".
                    folderID = folderSubSegment[1];
                    LinkType = ParseNrl.NrlType.Folder;
                } 
                else if(segment_lower.StartsWith("tab:") || segment_lower.StartsWith("documentsearchfolder:"))
                {
                    var tabSegment = segment.Split(':');
                    if (tabSegment.Length != 3)
                    {
                        throw new System.ArgumentOutOfRangeException(
                            string.Format("invalid container entry in moniker {0}", moniker));
                    }
                    // Unlike folder segments, tab, documentsearchfolder and page segments use the
                    // whole middle part as the ID, with no comma split.
                    folderID = tabSegment[1];
                    LinkType = ParseNrl.NrlType.Folder;
                }
                else if(segment_lower.StartsWith("page:"))
                {
                    var pageSegment = segment.Split(':');
                    if(pageSegment.Length != 3)
                    {
                        throw new System.ArgumentOutOfRangeException(
                            string.Format("invalid container entry in moniker {0}", moniker));
                    }
                    folderID = pageSegment[1];
                    LinkType = ParseNrl.NrlType.Workspace;
                }

                // LinkObject is rebuilt after every segment, so the final object reflects the
                // Database, IDs and LinkType reached after the last segment. For database DB and
                // document 123,4, the ID is "DB!123.4". For folder 77, it is "DB!77".
                if (LinkType == ParseNrl.NrlType.Document)
                {
                    LinkObject = new WObject(Database, Database + "!" +docNumber + "." + docVersion);
                }
                else
                {
                    LinkObject = new WObject(Database, Database + "!" + folderID);
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Starts at 1 and changes only when the INI file contains a version/latest key.
        /// </summary>
        private int AlwaysLatestVersion = 1;
        public string Server { get; protected set; } = string.Empty;
        public string Database { get; protected set; } = string.Empty;
    }
}
