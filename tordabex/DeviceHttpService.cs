/*
 * Sends HTTP requests for the agent, both to the collector and to printers. SendMessage and
 * SendMessageToStringResponse post JSON through one static HttpClient to BaseUrl plus the message
 * path, then unwrap the MpsApiResponse envelope. The printer methods build a new client and
 * handler on each call, and those handlers accept any server certificate. Configure sets the base
 * URL and the headers that every method adds. Until Configure runs, BaseUrl is empty, so collector
 * posts go to the bare path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using tordabex.Models;

namespace tordabex
{
    public sealed class DeviceHttpService : IDeviceTransportService
    {
        /// <summary>
        /// Shared by every DoPost(string, string) call for the life of the process, so its handler
        /// settings apply to all collector traffic.
        /// </summary>
        private static readonly HttpClientHandler _handler;
        private static readonly HttpClient _client;
        
        static DeviceHttpService()
        {
            _handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            // Common TLS settings; server certificates are validated by the platform.
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Create the ONE shared client
            _client = new HttpClient(_handler)
            {
                Timeout = TimeSpan.FromSeconds(500) // Set in one place
            };

            // Accept-Encoding (works with Automatic Decompression)
            _client.DefaultRequestHeaders.AcceptEncoding.ParseAdd("gzip, deflate");
        }
        
        /// <summary>
        /// Lazy makes one shared instance on first access. The constructor is still public, so
        /// other instances with their own BaseUrl and headers can exist.
        /// </summary>
        private static readonly Lazy<DeviceHttpService> _instance =
            new Lazy<DeviceHttpService>(() => new DeviceHttpService());

        public static DeviceHttpService Instance => _instance.Value;

        
        /// <summary>
        /// Dictionary that contains the default headers
        /// </summary>
        private Dictionary<string, string> DefaultHeaders { get; set; }

        /// <summary>
        /// Contains base url of the service
        /// </summary>
        private string BaseUrl { get; set; }

        #region Constructors

        public DeviceHttpService()
        {
            BaseUrl = string.Empty;
            DefaultHeaders = new Dictionary<string, string>();
        }

        /// <summary>
        /// A null defaultHeaders is allowed; every header helper skips a null dictionary.
        /// </summary>
        public void Configure(string baseUrl, Dictionary<string, string> defaultHeaders = null)
        {
            BaseUrl = baseUrl;
            DefaultHeaders = defaultHeaders;
        }
        
        #endregion


        /// <summary>
        /// Deserializes Body.Content as T only when the status is "S" and Content is present. Any
        /// other status throws with StatusMessage. If Header is missing, Status is null, so the
        /// call throws with a null message. A null envelope, or an "S" envelope with no content,
        /// returns default(T).
        /// </summary>
        public async Task<T> SendMessage<T>(Message message)
        {
            var strRes = await DoPost(BaseUrl + message.UrlPathName, message.Data?.ToString() ?? string.Empty);

            var res = JsonConvert.DeserializeObject<MpsApiResponse>(strRes);
            if (res?.Header?.Status == "S" && res.Body?.Content != null)
            {
                return JsonConvert.DeserializeObject<T>(res.Body.Content.ToString());
            }
            else if (res != null && res.Header?.Status != "S") // has error
                throw new Exception(res?.Header?.StatusMessage);
            else
                return default(T);
        }
        
        /// <summary>
        /// Like SendMessage, but returns Content as raw text. It returns null for an "S" envelope
        /// without content and for a null envelope, and throws for any other status.
        /// </summary>
        public async Task<string> SendMessageToStringResponse(Message message)
        {
            var strRes = await DoPost(BaseUrl + message.UrlPathName, message.Data?.ToString() ?? string.Empty);

            var res = JsonConvert.DeserializeObject<MpsApiResponse>(strRes);
            if (res?.Header?.Status == "S")
            {
                return res.Body?.Content?.ToString();
            }
            else if (res != null) // has error
                throw new Exception(res?.Header?.StatusMessage);
            else
                return null;
        }

        #region Do Functions

        public async Task<string> DoPost(string url, string strData)
        {
            // The shared client's headers are rebuilt on every call, so the current DefaultHeaders
            // are sent and earlier ones are not. Clear also removes the Accept-Encoding header
            // added in the static constructor.
            _client.DefaultRequestHeaders.Clear();
            if (DefaultHeaders != null)
            {
                foreach (var kv in DefaultHeaders)
                    _client.DefaultRequestHeaders.Add(kv.Key, kv.Value);
            }

            using var content = new StringContent(strData, Encoding.UTF8, "application/json");

            using var res = await _client.PostAsync(url, content);
            // A non-success status throws HttpRequestException here, before the body is read.
            res.EnsureSuccessStatusCode();
            return await res.Content.ReadAsStringAsync();
        }

        public async Task<string> DoPost(string baseAddress, HttpClientHandler handler, HttpRequestMessage request)
        {
            // Disposing this client also disposes the caller's handler, so a handler can serve
            // only one request.
            using var client = new HttpClient(handler);

            // The callback is set before SendAsync, so it covers this request; it accepts any
            // certificate whatever the chain errors.
            handler.ServerCertificateCustomValidationCallback = (a, cert, chain, errors) =>
            {
                if (chain == null)
                    Console.WriteLine("No chain...");
                return true;
            };

            using var response = await client.SendAsync(request);

            try
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException ex)
            {
                // The error is rewrapped as a plain Exception with the same message and inner
                // exception, so callers cannot catch HttpRequestException.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        public async Task<string> DoGetWithCookie(string url, List<Cookie> responseCookies)
        {
            // Each call gets a new cookie container, so cookies never carry over between calls.
            // The caller gets them only through responseCookies.
            var cookieHandler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                CookieContainer = new CookieContainer(),
                ServerCertificateCustomValidationCallback = (request, cert, chain, errors) => true
            };

            using (var client = new HttpClient(cookieHandler)
            {
                Timeout = _client.Timeout
            })
            {
                ApplyDefaultHeaders(client);
                SetSecurityProtocols();

                var uri = new Uri(url);

                var response = await client.GetAsync(uri);
                // Throws HttpRequestException on a failed status; CannonPrinterXmlService catches
                // this to retry with its alternate login path.
                response.EnsureSuccessStatusCode();

                // Appends only the cookies that match this URI to the caller's list and leaves its
                // existing entries in place.
                responseCookies.AddRange(cookieHandler.CookieContainer.GetCookies(uri).Cast<Cookie>());

                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<string> DoGet(string url, bool isAuth = false, int authType = 0, string username = "", string password = "")
        {
            using (var client = new HttpClient(CreatePrinterHandler()))
            {
                SetSecurityProtocols();

                   // The Authorization header is set only when isAuth is true and authType equals
                   // AuthenticationType.Basic. For example, user "a" with password "b" sends
                   // "Basic " plus the Base64 of the ASCII text "a:b". Other auth types send no
                   // credentials.
                   if(isAuth && authType == AuthenticationType.Basic)
                   {
                       var byteArray = System.Text.Encoding.ASCII.GetBytes($"{username}:{password}");
                       string svcCredentials = Convert.ToBase64String(byteArray);
                      client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", svcCredentials);
                   }
                   
                SetDefaultHeader(client);

                using (var response = await client.GetAsync(url))
                {
                    try
                    {
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                    catch (HttpRequestException ex)
                    {
                        // Rewrapped as in the handler-based DoPost, so callers see Exception with
                        // the original message.
                        throw new Exception(ex.Message, ex.InnerException);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike DoGet, a failed status here throws HttpRequestException directly, not rewrapped.
        /// </summary>
        public async Task<string> DoXmlPut(string url, string xmlData)
        {
            using (var client = new HttpClient(CreatePrinterHandler()))
            {
                SetSecurityProtocols();

                SetDefaultHeader(client);

                // The XML is sent as UTF-8 with a text/xml content type.
                StringContent content = new StringContent(xmlData, Encoding.UTF8, "text/xml");

                using (var response = await client.PutAsync(url, content))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        public async Task<string> DoXmlPost(string url, string xmlData)
        {
            using (var client = new HttpClient(CreatePrinterHandler()))
            {
                SetSecurityProtocols();

                SetDefaultHeader(client);

                StringContent content = new StringContent(xmlData, Encoding.UTF8, "text/xml");

                using (var response = await client.PostAsync(url, content))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// Adds headers to a per-call client, so nothing needs clearing. It does the same as
        /// ApplyDefaultHeaders.
        /// </summary>
        private void SetDefaultHeader(HttpClient client)
        {
            
            if (DefaultHeaders != null)
            {
                foreach (var key in DefaultHeaders.Keys)
                {
                    client.DefaultRequestHeaders.Add(key, DefaultHeaders[key]);
                }
            }
        }
        
        private void ApplyDefaultHeaders(HttpClient client)
        {
            if (DefaultHeaders != null)
            {
                foreach (var kv in DefaultHeaders)
                    client.DefaultRequestHeaders.Add(kv.Key, kv.Value);
            }
        }
        
        private void SetSecurityProtocols()
        {
            // Writes the process-wide ServicePointManager setting on each call, with the same
            // value as the static constructor.
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        // Printers present their own self-signed certificates; accept them per connection only.
        private static HttpClientHandler CreatePrinterHandler()
        {
            // A new handler per call, disposed with the client that uses it.
            return new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (request, cert, chain, errors) => true
            };
        }

        #endregion
    }
}
