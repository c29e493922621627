/*
 * Wraps HttpClient calls for JSON POST, XML PUT, plain GET, cookie-collecting GET, caller-built
 * requests and streamed file downloads, returning response bodies as strings. Each call creates
 * and disposes its own HttpClient. The only state shared between calls is the optional header
 * dictionary from the constructor, which SetDefaultHeader copies onto every new client.
 * Certificate checks accept a connection only when there are no SSL policy errors, either through
 * a callback on the handler or through the process-wide ServicePointManager hook set by
 * ValidateSslCallback. A non-success status always throws, but some methods rethrow it as a plain
 * Exception.
 */
using System;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;

namespace BrivoLin
{
    public class DeviceHttpService
    {
        /// <summary>
        /// Get or Set Request Header Default Value
        /// </summary>
        private Dictionary<string, string> DefaultHeaders { get; set; }

        /// <summary>
        /// HTTP Base URL
        /// </summary>
        private string BaseUrl { get; set; }

        /// <summary>
        /// HTTP Call
        /// </summary>
        /// <param name="baseUrl">Base Url</param>
        /// <param name="defaultHeaders">HTTP Call Default Header</param>
        public DeviceHttpService(string baseUrl, Dictionary<string, string> defaultHeaders = null)
        {
            BaseUrl = baseUrl;
            // Stored as given and may be null, in which case no extra headers are sent; the
            // dictionary is read again on every request, so later changes the caller makes to it
            // show up in later calls.
            DefaultHeaders = defaultHeaders;
        }

        /// <summary>
        /// Leaves BaseUrl and DefaultHeaders null, so requests carry no default headers.
        /// </summary>
        public DeviceHttpService()
        {
        }


        /// <summary>
        /// Http Post Request 
        /// </summary>
        /// <param name="url">Http URL</param>
        /// <param name="objData">Http Request RequestBody</param>
        /// <returns></returns>
        public async Task<string> DoPost(string url, object objData)
        {

            // A fresh client per call means headers added by SetDefaultHeader never pile up across
            // calls.
            using (HttpClient client = new HttpClient())
            {
                ValidateSslCallback();

                SetDefaultHeader(client);

                // Camel-casing renames only properties without an explicit name; JsonProperty
                // names on the models, such as "Updater" on IoTDeviceInfo, are written exactly as
                // declared.
                var contractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                };

                // The body is indented JSON sent as application/json in UTF-8; a null objData is
                // sent as the text null.
                StringContent content = new StringContent(JsonConvert.SerializeObject(objData, new JsonSerializerSettings()
                {
                    ContractResolver = contractResolver
                    , Formatting = Formatting.Indented
                }), Encoding.UTF8, "application/json");

                using (var response = await client.PostAsync(url, content))
                {
                    // Here a failure status surfaces as the HttpRequestException itself, not
                    // rewrapped.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        public async Task<string> DoGetWithCookie(string url, List<Cookie> responseCookies)
        {
            // The handler's own container collects whatever cookies the server sets during this
            // request.
            CookieContainer cookies = new CookieContainer();
            HttpClientHandler handler = new HttpClientHandler();
            handler.CookieContainer = cookies;
            Uri uri = new Uri(url);

            using (var client = new HttpClient(handler))
            {
                SetDefaultHeader(client);

                client.BaseAddress = new Uri(uri.Scheme + "://" + uri.Authority);

                // Handler settings must be assigned before the first request goes out, so this
                // must stay above GetAsync; the callback logs when no chain is given and accepts
                // the certificate only when there are no policy errors.
                handler.ServerCertificateCustomValidationCallback =
                    (request, cert, chain, errors) =>
                    {
                        if (chain == null)
                        {
                            Console.WriteLine("No chain...");
                        }
                        return errors == SslPolicyErrors.None;
                    };


                using (var response = await client.GetAsync(uri.AbsolutePath))
                {
                    try
                    {
                        response.EnsureSuccessStatusCode();
                        var result = await response.Content.ReadAsStringAsync();

                        // Cookies the container holds for this URI are appended to the caller's
                        // list, which must not be null; they are copied only after a success
                        // status, so a failed call leaves the list untouched.
                        responseCookies.AddRange(from Cookie cookie in handler.CookieContainer.GetCookies(uri) select cookie);
                        return result;
                    }
                    catch (HttpRequestException ex)
                    {
                        // Rewrapping as a plain Exception keeps the message and inner exception
                        // but not the HttpRequestException type, so a catch for that type will not
                        // see it.
                        throw new Exception(ex.Message, ex.InnerException);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a request built by the caller through the caller's handler; the default headers
        /// are not applied here, so the request must carry its own.
        /// </summary>
        public async Task<string> DoPost(string baseAddress, HttpClientHandler handler, HttpRequestMessage request)
        {
            // HttpClient disposes the handler along with itself, so the handler passed in cannot
            // be reused after this call, and it must not have sent a request before, because its
            // certificate callback is assigned next.
            using (var client = new HttpClient(handler))
            {
                // Replaces any certificate callback the caller already set on the handler.
                handler.ServerCertificateCustomValidationCallback =
                    (e, cert, chain, errors) =>
                    {
                        if (chain == null)
                        {
                            Console.WriteLine("No chain...");
                        }
                        return errors == SslPolicyErrors.None;
                    };
                using (var response = await client.SendAsync(request))
                {
                    try
                    {
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                    catch (HttpRequestException ex)
                    {
                        throw new Exception(ex.Message, ex.InnerException);
                    }
                }
            }
        }


        /// <summary>
        /// Http Get 
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isAuth">Http Call required authentication when true</param>
        /// <param name="authType">Set Authentication Type (0 : Basic , 1 : Bearer)</param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<string> DoGet(string url, bool isAuth = false, int authType = 0, string username = "", string password = "")
        {
            using (HttpClient client = new HttpClient())
            {

                ValidateSslCallback();

                SetDefaultHeader(client);

                using (var response = client.GetAsync(url).Result)
                {
                    try
                    {
                        response.EnsureSuccessStatusCode();
                        return response.Content.ReadAsStringAsync().Result;
                    }
                    catch (HttpRequestException ex)
                    {
                        throw new Exception(ex.Message, ex.InnerException);
                    }
                }
            }
        }

        /// <summary>
        /// HTTP Put Request With Xml Data 
        /// </summary>
        /// <param name="url">Http URL</param>
        /// <param name="xmlData">Xml Request Data</param>
        /// <returns></returns>
        public async Task<string> DoXmlPut(string url, string xmlData)
        {
            using (HttpClient client = new HttpClient())
            {

                ValidateSslCallback();

                SetDefaultHeader(client);

                // The XML string is sent as-is as text/xml in UTF-8; nothing here checks that it
                // is well-formed.
                StringContent content = new StringContent(xmlData, Encoding.UTF8, "text/xml");

                using (var response = await client.PutAsync(url, content))
                {
                    // As in the JSON POST, a failure status throws HttpRequestException unchanged.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// Http Get Request For DownLoad Large File
        /// </summary>
        /// <param name="url">Http URL</param>
        /// <param name="copyToPath">Target Directory Path</param>
        /// <returns></returns>
        public async Task HttpGetLargeFile(string url, string copyToPath)
        {
            using (HttpClient client = new HttpClient())
            {
                ValidateSslCallback();
                SetDefaultHeader(client);
                // copyToPath is opened as a file, and FileMode.Create overwrites any file already
                // there.
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk
                // rather than buffered whole in memory; a failure status throws before the target
                // file is opened.
                using (Stream httpStream = await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead).Result.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                using (Stream streamToWriteTo = File.Open(copyToPath, FileMode.Create))
                {
                    await httpStream.CopyToAsync(streamToWriteTo);
                    await streamToWriteTo.FlushAsync();
                }
            }
        }

        #region =============== Private Method ====================
        /// <summary>
        /// Called once per fresh client, since adding the same name twice to one client would
        /// append a second value to that header.
        /// </summary>
        private void SetDefaultHeader(System.Net.Http.HttpClient client)
        {
            if (DefaultHeaders != null)
            {
                foreach (var key in DefaultHeaders.Keys)
                {
                    client.DefaultRequestHeaders.Add(key, DefaultHeaders[key]);
                }
            }
        }

        /// <summary>
        /// Sets the process-wide protocol choice to the operating system default and adds one more
        /// handler to ServicePointManager's global certificate callback on each call; that handler
        /// accepts a certificate only when there are no SSL policy errors.
        /// </summary>
        private void ValidateSslCallback()
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        #endregion
    }
}
