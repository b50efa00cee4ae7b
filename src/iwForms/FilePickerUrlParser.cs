/*
 * Reads file-picker settings from the query string of a URL. ParseUrl parses the query once into a
 * name/value collection, and each property then reads one key from it on every access. Each
 * property converts its key to a list, an enum, an object, a number or a string. Missing keys fall
 * back to defaults (empty lists, Document, Single, null, zero or null strings) rather than
 * throwing. Most string values pass through SafeUrlDecode, which decodes a second time on top of
 * the decoding ParseQueryString already does; Mode, FolderType, multiselect and dfindex skip that
 * step.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace iwForms
{
    public class FilePickerUrlParser
    {
        private readonly NameValueCollection m_oQueryParams;

        /// <summary>
        /// new Uri throws UriFormatException for a relative or malformed address, so ParseUrl needs
        /// an absolute URL.
        /// </summary>
        private FilePickerUrlParser(string sURL)
        {
            var myUri = new Uri(sURL);
            m_oQueryParams = HttpUtility.ParseQueryString(myUri.Query);
        }

        public static FilePickerUrlParser ParseUrl(string sUrl)
        {
            return new FilePickerUrlParser(sUrl);
        }

        /// <summary>
        /// Comma-separated "actions" value as a list; a missing or empty value gives an empty list,
        /// and String.Split keeps empty entries, so "open,,save" yields three items, the middle one
        /// empty.
        /// </summary>
        public ArrayList Actions
        {
            get
            {
                var sActions = SafeUrlDecode(m_oQueryParams.Get("actions"));

                if (!string.IsNullOrEmpty(sActions))
                {
                    return new ArrayList(sActions.Split(','));
                }
                return new ArrayList();
            }
        }

        /// <summary>
        /// Combines the comma-separated "types" tokens with bitwise OR; for example
        /// "folder,document_shortcut" gives Folder | Document, and an unknown token maps to None
        /// and adds nothing. With no "types" value the result is Document.
        /// </summary>
        public IWEnumObjectSelectionType SelectableWObjectType
        {
            get
            {
                var sTypes = SafeUrlDecode(m_oQueryParams.Get("types"));

                if (!string.IsNullOrEmpty(sTypes))
                {
                    var sSplitedTypes = sTypes.Split(',');

                    if (sSplitedTypes != null)
                    {
                        var eObjType = GetEnumFromType(sSplitedTypes[0]);

                        // see if there are multiple types
                        if (sSplitedTypes.Length > 1)
                        {
                            for (var i = 1; i < sSplitedTypes.Length; i++)
                            {
                                eObjType |= GetEnumFromType(sSplitedTypes[i]);
                            }
                        }
                        return eObjType;
                    }
                }

                return IWEnumObjectSelectionType.Document;
            }
        }

        /// <summary>
        /// Token matching is exact and case-sensitive, so "Folder" maps to None; each shortcut
        /// variant maps to the same value as its plain type, and "email" has no shortcut variant.
        /// </summary>
        private IWEnumObjectSelectionType GetEnumFromType(string sType)
        {
            switch (sType)
            {
                case "folder":
                case "folder_shortcut":
                    return IWEnumObjectSelectionType.Folder;
                case "workspace":
                case "workspace_shortcut":
                    return IWEnumObjectSelectionType.Workspace;
                case "document":
                case "document_shortcut":
                    return IWEnumObjectSelectionType.Document;
                case "email":
                    return IWEnumObjectSelectionType.MailMessage;
                case "tab":
                case "tab_shortcut":
                    return IWEnumObjectSelectionType.Tab;
            }
            return IWEnumObjectSelectionType.None;
        }

        /// <summary>
        /// Multiple only when "multiselect" is "true" after trimming and ignoring case, such as "
        /// TRUE "; any other or missing value means Single.
        /// </summary>
        public IWEnumSelectionType SelectionType
        {
            get
            {
                var sMultiselect = m_oQueryParams.Get("multiselect");
                if (!string.IsNullOrEmpty(sMultiselect) && sMultiselect.ToLowerInvariant().Trim() == "true")
                {
                    return IWEnumSelectionType.Multiple;
                }

                else
                {
                    return IWEnumSelectionType.Single;
                }
            }
            
        }

        /// <summary>
        /// Resolves "startdoc" through WObject.FromID; any exception from the lookup is swallowed,
        /// so an ID that fails to resolve gives null just as a missing key does.
        /// </summary>
        public IWObject StartObject
        {
            get
            {
                var sStartDoc = SafeUrlDecode(m_oQueryParams.Get("startdoc"));

                if (!string.IsNullOrEmpty(sStartDoc))
                {
                    try
                    {
                        return WObject.FromID(sStartDoc);

                    }
                    catch { }

                }

                return null;
            }
        }

        /// <summary>
        /// Parses "dfindex" as an integer, falling back to 0 when it is missing or not a number;
        /// negative numbers pass through unchanged.
        /// </summary>
        public int TypeFilterIndex
        {
            get
            {
                var nIndex = 0;
                var sFilterIndex = m_oQueryParams.Get("dfindex");
                int nDefaultFilterIndex;

                if (!string.IsNullOrEmpty(sFilterIndex) && int.TryParse(sFilterIndex, out nDefaultFilterIndex))
                {
                    nIndex = nDefaultFilterIndex;
                }
                return nIndex;
            }
        }

        /// <summary>
        /// Same as Actions but split on '$', so "a$b" gives two entries.
        /// </summary>
        public ArrayList TypeFilters
        {
            get
            {
                var sTypeFilters = SafeUrlDecode(m_oQueryParams.Get("typeFilters"));

                if (!string.IsNullOrEmpty(sTypeFilters))
                {
                    return new ArrayList(sTypeFilters.Split('$'));
                }
                return new ArrayList();
            }
        }

        /// <summary>
        /// Null or empty input is returned as is, since there is nothing to decode. Because
        /// ParseQueryString has already decoded once, "%2520" in the URL becomes "%20" there and "
        /// " here.
        /// </summary>
        private string SafeUrlDecode(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return sValue;
            }

            return HttpUtility.UrlDecode(sValue);
        }

        public string Caption
        {
            get
            {
                return SafeUrlDecode(m_oQueryParams.Get("title"));
            }
        }

        public string Mode
        {
            get
            {
                return m_oQueryParams.Get("mode");
            }
        }
        
        public string Start
        {
            get
            {
                return SafeUrlDecode(m_oQueryParams.Get("start"));
            }
        }
        
        public string Filename
        {
            get
            {
                return SafeUrlDecode(m_oQueryParams.Get("filename"));
            }
        }
        
        public string Buttons
        {
            get
            {
                return SafeUrlDecode(m_oQueryParams.Get("buttons"));
            }
        }
        
        public string FolderType
        {
            get
            {
                return m_oQueryParams.Get("folder_type");
            }
        }
    }
}
