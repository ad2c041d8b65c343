/*
 * Sends HTTP requests through a cache of shared HttpClient instances, one per scheme, host and
 * port, each built lazily on first use. RequestAsync and Request both pass their arguments to
 * BuildRequest, which assembles the method, headers, cookies and body. They then send the request
 * with the cached client for the URL and read the response body as text. Neither method throws: a
 * failure comes back as an empty body with an error message, and a non-200 status gives an empty
 * body unless IgnoreHttpStatus is set. The client cache is static, so every instance shares it and
 * any instance's Dispose empties it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace CaltaZa.Services
{
    public class HttpClientUtils : IDisposable
    {
        private static ConcurrentDictionary<string, long> IPRequestHash = new ConcurrentDictionary<string, long>();

        private bool _disposed = false;
        /// <summary>
        /// Lazy wrapping means that when threads race on GetOrAdd for one base address, only one
        /// HttpClient is constructed, since only the stored Lazy's Value is ever read.
        /// </summary>
        private static ConcurrentDictionary<string, Lazy<HttpClient>> _clients = new ConcurrentDictionary<string, Lazy<HttpClient>>();
        /// <summary>
        /// Reduces a URL to its scheme, host and port so all paths and queries on one server share
        /// a cache key; a URL that cannot be parsed, including a relative one, maps to the shared
        /// key "default".
        /// </summary>
        public static string GetBaseAddressForHttpClient(string url)
        {
            try
            {
                var uri = new Uri(url);
                return uri.GetLeftPart(UriPartial.Authority); // scheme + host + port
            }
            catch
            {
                return "default"; // 解析失败用 default
            }
        }

        /// <summary>
        /// The timeout applies only when the client for this base address is first created; later
        /// calls with another timeout reuse that client with its original timeout. Zero or less
        /// gives 90 seconds.
        /// </summary>
        private static HttpClient GetHttpClient(string url, int timeout = 0)
        {
            string baseAddress = GetBaseAddressForHttpClient(url);

            var lazy = _clients.GetOrAdd(baseAddress, key =>
                new Lazy<HttpClient>(() =>
                {
                    HttpClient client = null;
                    // In a browser the default handler is used, since SocketsHttpHandler is not
                    // supported there.
                    if (IsRealBrowserWasm())
                    {
                        client = new HttpClient();
                    }
                    else
                    {
                        // With cookies off in the handler, the Cookie header built in BuildRequest
                        // is the only cookie source and Set-Cookie replies are stored nowhere; the
                        // five-minute pooled lifetime makes connections reopen so DNS changes are
                        // picked up.
                        client = new HttpClient(new SocketsHttpHandler
                        {
                            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
                            PooledConnectionIdleTimeout = TimeSpan.FromMinutes(1),
                            ConnectTimeout = TimeSpan.FromSeconds(20),
                            MaxConnectionsPerServer = 50,
                            AutomaticDecompression = DecompressionMethods.All,
                            UseCookies = false,
                            UseProxy = false
                        });
                    }
                    if (timeout > 0)
                    {
                        client.Timeout = TimeSpan.FromSeconds(timeout);
                    }
                    else
                    {
                        client.Timeout = TimeSpan.FromSeconds(90);
                    }
                    return client;
                }));

            return lazy.Value;
        }
        /// <summary>
        /// Treats the runtime as browser WebAssembly if the framework description mentions
        /// WebAssembly or GCHandle, otherwise falls back to the OS check.
        /// </summary>
        public static bool IsRealBrowserWasm()
        {
            var framework = RuntimeInformation.FrameworkDescription;
            if (framework.Contains("WebAssembly", StringComparison.OrdinalIgnoreCase) || framework.Contains("GCHandle", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return OperatingSystem.IsBrowser();
        }
        /// <summary>
        /// Returns (body, status code as text, error message). A 200 response, or any response when
        /// IgnoreHttpStatus is true, yields its body; other statuses yield an empty body with their
        /// code and no message.
        /// </summary>
        public static async Task<(string, string, string)> RequestAsync(string Url
                       , string Method
                       , string DataToSend
                       , Encoding encoding
                       , CookieContainer cc
                       , string referer
                       , string ContentType
                       , string HeaderString
                       , bool IgnoreHttpStatus
                       , string userAgent
                       , string[] HeaderArr
                       , int timeout = 0)
        {
            try
            {
                using (var requestMessage = BuildRequest(Url, Method, DataToSend, encoding, cc, referer, ContentType
                    , HeaderString, userAgent, HeaderArr, timeout))
                {

                    using (var responseMessage = await GetHttpClient(Url, timeout).SendAsync(requestMessage))
                    {
                        string httpCode = "";
                        if (responseMessage != null)
                        {
                            httpCode = ((int)responseMessage.StatusCode).ToString();
                        }
                        if (responseMessage != null && (IgnoreHttpStatus || responseMessage.StatusCode == HttpStatusCode.OK))
                        {
                            return (await responseMessage.Content.ReadAsStringAsync(), httpCode, "");
                        }
                        else
                        {
                            return ("", httpCode, "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including timeouts, unparsable URLs or headers rejected in
                // BuildRequest, is reported as "502" with the exception message, not as a status
                // the server sent.
                return ("", "502", ex.Message);
            }
        }

        /// <summary>
        /// Blocking counterpart of RequestAsync that returns only the body. On an exception
        /// httpCode keeps the value the caller passed in rather than becoming "502", and errorMsg
        /// is written only then.
        /// </summary>
        public static string Request(string Url
                       , string Method
                       , string DataToSend
                       , Encoding encoding
                       , CookieContainer cc
                       , string referer
                       , string ContentType
                       , string HeaderString
                       , bool IgnoreHttpStatus
                       , string userAgent
                       , string[] HeaderArr
                       , int timeout
                       , ref string httpCode
                       , ref string errorMsg)
        {

            try
            {
                using (var requestMessage = BuildRequest(Url, Method, DataToSend, encoding, cc, referer, ContentType
                    , HeaderString, userAgent, HeaderArr, timeout))
                {

                    using (var responseMessage = GetHttpClient(Url, timeout).SendAsync(requestMessage).ConfigureAwait(false).GetAwaiter().GetResult())
                    {
                        if (responseMessage != null)
                        {
                            httpCode = ((int)responseMessage.StatusCode).ToString();
                        }
                        if (responseMessage != null && (IgnoreHttpStatus || responseMessage.StatusCode == HttpStatusCode.OK))
                        {
                            return responseMessage.Content.ReadAsStringAsync().Result;
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Headers are added in a fixed order and each skips a name already present. So
        /// HeaderString wins over HeaderArr, both win over userAgent, and an explicit Cookie header
        /// suppresses the one built from cc.
        /// </summary>
        private static HttpRequestMessage BuildRequest(string Url
                , string Method
                , string DataToSend
                , Encoding encoding
                , CookieContainer cc
                , string referer
                , string ContentType
                , string HeaderString
                , string? userAgent
                , string[] HeaderArr
                , int timeout
            )
        {
            // Any method other than GET, PUT or DELETE, including PATCH and HEAD, is sent as POST.
            Method = Method.ToUpper();
            if (Method != "GET" && Method != "PUT" && Method != "DELETE")
            {
                Method = "POST";
            }
            // Encoded before the method is checked, so DataToSend and encoding must be non-null
            // even for GET; otherwise this throws and the caller reports an error.
            byte[] bodyBytes = encoding.GetBytes(DataToSend);
            var request = new HttpRequestMessage();
            request.Method = GetMethod(Method);
            request.RequestUri = new Uri(Url);
            if (referer != null && referer != "")
            {
                request.Headers.Referrer = new Uri(referer);
            }
            // Splits on every colon, so the header is added only when there is exactly one.
            // "X-Token: abc" gives name "X-Token" and value "abc", while a value with its own
            // colon is dropped.
            if (HeaderString != null && HeaderString != "")
            {
                string[] parts = HeaderString.Split(':');
                if (parts.Length == 2)
                {
                    string hname = parts[0];
                    string hvalue = parts[1];
                    hname = hname.Trim();
                    hvalue = hvalue.Trim();
                    if (hname != "" && hvalue != "")
                    {
                        // Content headers such as Content-Type make Add throw on request headers;
                        // the ContentType parameter sets that one instead.
                        if (!request.Headers.Contains(hname))
                        {
                            request.Headers.Add(hname, hvalue);
                        }
                    }
                }
            }
            if (HeaderArr != null && HeaderArr.Length > 0)
            {
                for (int i = 0; i < HeaderArr.Length; i++)
                {
                    string rawHeader = HeaderArr[i];
                    string header = rawHeader.Trim();
                    if (header.Trim() != "")
                    {
                        // Splits at the first colon, so values may hold more colons; a line with
                        // no colon, or one starting with a colon, is skipped. The name is not
                        // trimmed, so a space before the colon stays in it.
                        int colonIndex = header.IndexOf(':');
                        if (colonIndex > 0 && colonIndex < header.Length)
                        {
                            string HeaderName = header.Substring(0, colonIndex);
                            string HeaderValue = header.Substring(colonIndex + 1, (header.Length) - colonIndex - 1);
                            if (!request.Headers.Contains(HeaderName))
                            {
                                request.Headers.Add(HeaderName, HeaderValue);
                            }
                        }
                    }
                }
            }
            if (userAgent != null && userAgent != "")
            {
                if (!request.Headers.Contains("User-Agent"))
                {
                    request.Headers.Add("User-Agent", userAgent);
                }
            }
            if (cc != null)
            {
                // Only cookie names and values are sent, joined with "; ": a=1 and b=2 become
                // "a=1; b=2". The container is read here but never updated from the response.
                var cookies = cc.GetCookies(request.RequestUri!);
                if (cookies.Count > 0)
                {
                    string cookieString = string.Join("; ", cookies.Cast<Cookie>().Select(c => $"{c.Name}={c.Value}"));
                    if (!request.Headers.Contains("Cookie"))
                    {
                        request.Headers.Add("Cookie", cookieString);
                    }
                }
            }
            // GET requests carry no body even when DataToSend is non-empty.
            if (request.Method == HttpMethod.Post || request.Method == HttpMethod.Put || request.Method == HttpMethod.Patch || request.Method == HttpMethod.Delete)
            {
                var body = new ByteArrayContent(bodyBytes);
                // The text is parsed as a bare media type; the encoding only produces the bytes
                // and is not added as a charset.
                if (ContentType != null && ContentType.Trim() != "")
                {
                    body.Headers.ContentType = new MediaTypeHeaderValue(ContentType);
                }
                request.Content = body;
            }
            return request;
        }
        /// <summary>
        /// Matches a method name regardless of case and surrounding spaces; any unrecognised name
        /// falls back to GET.
        /// </summary>
        private static HttpMethod GetMethod(string method)
        {
            method = method.ToUpper();
            method = method.Trim();
            if (method == "POST")
            {
                return HttpMethod.Post;
            }
            if (method == "PUT")
            {
                return HttpMethod.Put;
            }
            if (method == "PATCH")
            {
                return HttpMethod.Patch;
            }
            if (method == "DELETE")
            {
                return HttpMethod.Delete;
            }
            if (method == "HEAD")
            {
                return HttpMethod.Head;
            }
            return HttpMethod.Get;
        }

        /// <summary>
        /// Disposes every client already created and empties the static cache shared by all
        /// instances, so later requests from anywhere build new clients; _disposed only guards this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                foreach (var lazy in _clients.Values)
                {
                    if (lazy.IsValueCreated)
                    {
                        lazy.Value.Dispose();
                    }
                }
                _clients.Clear();
                _disposed = true;
            }
        }
    }
}
