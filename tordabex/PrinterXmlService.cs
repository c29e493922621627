/*
 * Fetches documents by URL through DeviceHttpService and reads values out of the returned XML with
 * XPath. GetXmlValue chains a GET with GetXmlValuesPairs, which registers any namespace prefixes
 * and returns each matched node's text keyed by its position. The POST and PUT methods hand bodies
 * to the same DeviceHttpService instance, and GetHpDeviceUrl only builds request text without
 * sending it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace tordabex
{
    public class PrinterXmlService
    {
        private readonly DeviceHttpService _httpService = new DeviceHttpService();

        /// <summary>
        /// Each comma-separated entry must be prefix@uri, so "p@urn:x, q@urn:y" registers p and q
        /// with whitespace trimmed, and an entry without '@' throws IndexOutOfRangeException. The
        /// manager passed in is filled in place, so callers can ignore the return value, which is
        /// null for empty input.
        /// </summary>
        private XmlNamespaceManager GetXmlNamespaceManager(XmlNamespaceManager nsmgr, string xmlNamespaces)
        {
            if (string.IsNullOrEmpty(xmlNamespaces))
            {
                return null;
            }

            foreach (var namespaceMap in xmlNamespaces.Split(',').Select(name => new KeyValuePair<string, string>(name.Split('@')[0], name.Split('@')[1])))
            {
                nsmgr.AddNamespace(namespaceMap.Key.Trim(), namespaceMap.Value.Trim());
            }
            return nsmgr;
        }

        /// <summary>
        /// With isAuth on and authType 1, the page is asked for with basic auth as userId and
        /// password.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetXmlValue(string url, string xmlPath, string xmlNamespaces, bool isAuth = false, int authType = 0,
            string userId = "", string password = "")
        {
            var responseXml = await _httpService.DoGet(url, isAuth, authType, userId, password);

            return GetXmlValuesPairs(responseXml, xmlPath, xmlNamespaces);
        }

        public string GetHpDeviceUrl(string baseUrl)
        {
            return "GET " + baseUrl.Substring(baseUrl.IndexOf("/DevMgmt")) + " HTTP/1.1\r\nHOST: localhost\r\n\r\n";
        }

        public List<KeyValuePair<string, string>> GetXmlValuesPairs(string xml, string xmlPath, string xmlNamespaces)
        {
            var pairs = new List<KeyValuePair<string, string>>();

            var xdoc = new XmlDocument();
            // Malformed XML throws XmlException here, and nothing in this method catches it.
            xdoc.LoadXml(xml);

            var nsmgr = new XmlNamespaceManager(xdoc.NameTable);
            GetXmlNamespaceManager(nsmgr, xmlNamespaces);

            var nodes = xdoc.SelectNodes(xmlPath, nsmgr);
            var i = 0;

            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    // Keys are match positions as strings, so three matched nodes give "0", "1"
                    // and "2" in document order.
                    pairs.Add(new KeyValuePair<string, string>(i++.ToString(), node.InnerText));
                }
            }

            return pairs;
        }

        public async Task<string> SendXmlPostData(string url, string xmlPostData)
        {
            return await _httpService.DoXmlPost(url, xmlPostData);
        }

        public async Task<string> SendXmlPutData(string url, string xmlPutData)
        {
            return await _httpService.DoXmlPut(url, xmlPutData);
        }
    }
}
