/*
 * Derives server-specific keys from URLs: an XML-safe name for a server and a server-qualified
 * form of an object ID. Both start from the relative URL that UrlUtil.GetRelativeUrl returns for
 * the given address.
 */
using Newtonsoft.Json;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace Com.weldaVo.iwCommandUtilities
{
    [ComVisible(true)]
    [Guid("1B0ACA04-9705-4BA4-A344-C567797247F6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Com.weldaVo.iwCommandUtilities.WServerUrlManager")]
    public class WServerUrlManager
    {

        public static string GetServerXmlKey(string serverName)
        {
            string urlKey = UrlUtil.GetRelativeUrl(serverName, true);
            if (string.IsNullOrEmpty(urlKey))
            {
                return urlKey; // return "".
            }
            // Prefixes S and uppercases, then XmlConvert.EncodeName escapes characters not allowed
            // in XML names, so the key can serve as an element name.
            urlKey = string.Concat("S", urlKey.ToUpper());
            urlKey = System.Xml.XmlConvert.EncodeName(urlKey);
            return urlKey;
        }

        public static string GetInternalID(string restUrl, string objectID)
        {
            var result = objectID; // return original ID
            // A null or empty input leaves the ID as given; otherwise the result is the relative
            // URL, a colon, then objectID.
            if (string.IsNullOrEmpty(restUrl) || string.IsNullOrEmpty(objectID))
            {
                return result;
            }
            var prefix = UrlUtil.GetRelativeUrl(restUrl, true);
            result = $"{prefix}:{objectID}";
            return result;
        }

    }
}
