/*
 * Fetches a device page as XML through the shared DeviceHttpService. It follows one meta-refresh
 * redirect, and when the device answers with a session error it logs on to the device's remote UI
 * to get an SBID token, then re-posts the request with the logon cookies. GetXmlValues loads the
 * returned text into an XmlDocument and reads every node that an XPath expression selects.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using tordabex.Models;

namespace tordabex
{
    public class CannonPrinterXmlService
    {
        private readonly DeviceHttpService _deviceHttpService = DeviceHttpService.Instance;
        public async Task<string> GetXml(string url)
        {
            Uri uri = new Uri(url);
            // The scheme is detected by substring, so a URL containing "https" anywhere counts as
            // SSL; this decides both the scheme of the logon URL and whether the final POST is
            // upgraded to https.
            bool isSsl = url.Contains("https");

            string xml = await _deviceHttpService.DoGet(url);
            if (xml.Contains("http-equiv=\"refresh\""))
            {
                // The redirect target is the text after the last "url=" up to the next double
                // quote, so content="0; url=X" yields X; after a redirect the session is treated
                // as SSL.
                string redirectUrl = xml.Substring(xml.LastIndexOf("url=", System.StringComparison.Ordinal) + 4).Split('\"')[0];
                isSsl = true;
                xml = await _deviceHttpService.DoGet(redirectUrl);
            }

            // SES_ERR_URL in the body marks a session error; only the host of the original URL is
            // reused to reach the logon page.
            if (xml.Contains("SES_ERR_URL"))
            {
                string loginHtml = "";

                string ipaddr = uri.Host;

                string loginUrl = String.Format("{0}{1}{2}", isSsl ? "https://" : "http://", ipaddr, "/rui/logon_manager.html");
                List<Cookie> respCookies = new List<Cookie>();

                // If fetching logon_manager.html throws, the same URL with "login" in place of
                // "logon" is tried once, and a second failure propagates to the caller; cookies
                // from the response collect in respCookies.
                try
                {
                    loginHtml = await _deviceHttpService.DoGetWithCookie(loginUrl, respCookies);
                }
                catch (Exception)
                {
                    loginUrl = loginUrl.Replace("logon", "login");
                    loginHtml = await _deviceHttpService.DoGetWithCookie(loginUrl, respCookies);
                }

                // Without an SBID in the logon page, the session-error page itself is returned as
                // the result.
                if (loginHtml.Contains("SBID"))
                {
                    // The offset 7 skips `value=` plus the opening quote. This reads the first
                    // value= after "SBID".
                    string sbid = loginHtml.Substring(loginHtml.IndexOf("value=", loginHtml.IndexOf("SBID", System.StringComparison.Ordinal), System.StringComparison.Ordinal) + 7).Split('\"')[0];
                    CookieContainer cookies = new CookieContainer();

                    // Cookie paths are forced to /rui so the container sends them with requests
                    // under that path.
                    respCookies.ForEach(c =>
                    {
                        c.Path = "/rui";
                        cookies.Add(c);
                    });

                    HttpClientHandler httpClientHandler = new HttpClientHandler();
                    httpClientHandler.CookieContainer = cookies;

                    string postUrl = isSsl ? url.Replace("http:", "https:") : url;
                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, postUrl);
                    var formData = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("SBID", sbid) };
                    httpRequestMessage.Content = new FormUrlEncodedContent(formData);

                    // The original URL is posted with the SBID as the only form field, through a
                    // handler that carries the logon cookies.
                    xml = await _deviceHttpService.DoPost(postUrl, httpClientHandler, httpRequestMessage);
                }
            }
            return xml;
        }

        /// <summary>
        /// XML 데이터에서 지정된 XPath를 이용해 값을 추출하는 함수.
        /// </summary>
        /// <param name="xml">XML 문자열</param>
        /// <param name="oid">XPath 표현식 (예: "//body/div/div[2]/div...")</param>
        /// <returns>추출된 값의 리스트</returns>
        public List<KeyValuePair<string, string>> GetXmlValues(string xml, string oid)
        {
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            XmlNodeList nodeList = xmlDocument.SelectNodes(oid);

            // Entries are keyed by zero-based position as a string ("0", "1", ...) and hold each
            // node's InnerText. LoadXml throws on text that is not well-formed XML, and an XPath
            // that matches nothing gives an empty list.
            int i = 0;
            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    values.Add(new KeyValuePair<string, string>(i++.ToString(), node.InnerText));
                }
            }

            return values;
        }
    }
}
