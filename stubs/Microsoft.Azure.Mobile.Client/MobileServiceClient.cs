// Stand-in for Microsoft.WindowsAzure.MobileServices.MobileServiceClient (Azure Mobile Apps client):
// real HTTP with Newtonsoft JSON to the service URL, through the handlers it is given. The setting
// PRIVARO_API_URL, when set, replaces the URL the app names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Client of a mobile app backend. Paths starting with "/" are relative to the service URL,
    /// other names are custom APIs under "api/". The signed-in session token goes on every request
    /// as the X-ZUMO-AUTH header.
    /// </summary>
    public class MobileServiceClient : IDisposable
    {
        /// <summary>
        /// Environment variable that, when set, replaces the service URL given to the constructor.
        /// </summary>
        public const string UrlSetting = "PRIVARO_API_URL";

        private const string AuthHeader = "X-ZUMO-AUTH";

        private readonly HttpClient httpClient;

        /// <param name="mobileAppUri">Service URL; PRIVARO_API_URL replaces it when set.</param>
        /// <param name="handlers">Chained in order, the first sees each request first; the last
        /// one hands on to the network.</param>
        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            string setting = Environment.GetEnvironmentVariable(UrlSetting);
            string url = string.IsNullOrWhiteSpace(setting) ? mobileAppUri : setting.Trim();
            if (!url.EndsWith("/"))
                url += "/";
            MobileAppUri = new Uri(url, UriKind.Absolute);
            httpClient = new HttpClient(CreatePipeline(handlers ?? new HttpMessageHandler[0]));
        }

        /// <summary>
        /// The service URL requests go to (after PRIVARO_API_URL), ending with "/".
        /// </summary>
        public Uri MobileAppUri { get; private set; }

        /// <summary>
        /// The signed-in session; null when signed out. Set by LoginAsync, cleared by LogoutAsync.
        /// </summary>
        public MobileServiceUser CurrentUser { get; set; }

        /// <summary>
        /// Opens a session with a token from the identity provider (client flow): POST
        /// /.auth/login/{provider} with the token object, answered by
        /// {"authenticationToken": ..., "user": {"userId": ...}}.
        /// </summary>
        public async Task<MobileServiceUser> LoginAsync(string provider, JObject token)
        {
            if (string.IsNullOrWhiteSpace(provider))
                throw new ArgumentNullException(nameof(provider));
            if (token == null)
                throw new ArgumentNullException(nameof(token));

            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(MobileAppUri, ".auth/login/" + Uri.EscapeDataString(provider.ToLowerInvariant())));
            request.Content = new StringContent(token.ToString(Formatting.None), Encoding.UTF8, "application/json");
            JToken answer = Parse(await SendAsync(request, false).ConfigureAwait(false));

            string userId = (string)answer?.SelectToken("user.userId");
            string authenticationToken = (string)answer?.SelectToken("authenticationToken");
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(authenticationToken))
                throw new InvalidOperationException("The login answer carries no user or token.");

            CurrentUser = new MobileServiceUser(userId) { MobileServiceAuthenticationToken = authenticationToken };
            return CurrentUser;
        }

        /// <summary>
        /// Forgets the session on this client.
        /// </summary>
        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls an API without a body; an empty answer gives null.
        /// </summary>
        public Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters)
        {
            return InvokeApiAsync(apiName, null, method, parameters);
        }

        /// <summary>
        /// Calls an API with a JSON body (any method, DELETE included); an empty answer gives null.
        /// A status other than success raises MobileServiceInvalidOperationException carrying the
        /// response.
        /// </summary>
        public async Task<JToken> InvokeApiAsync(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters)
        {
            var request = new HttpRequestMessage(method ?? HttpMethod.Post, ApiUri(apiName, parameters));
            if (body != null)
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            return Parse(await SendAsync(request, true).ConfigureAwait(false));
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }

        private Uri ApiUri(string apiName, IDictionary<string, string> parameters)
        {
            if (string.IsNullOrWhiteSpace(apiName))
                throw new ArgumentNullException(nameof(apiName));

            string relative = apiName.StartsWith("/") ? apiName.Substring(1) : "api/" + apiName;
            if (parameters != null && parameters.Count > 0)
            {
                string query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
                relative += (relative.Contains("?") ? "&" : "?") + query;
            }
            return new Uri(MobileAppUri, relative);
        }

        private async Task<string> SendAsync(HttpRequestMessage request, bool withSession)
        {
            MobileServiceUser user = CurrentUser;
            if (withSession && user != null && !string.IsNullOrEmpty(user.MobileServiceAuthenticationToken))
                request.Headers.TryAddWithoutValidation(AuthHeader, user.MobileServiceAuthenticationToken);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);
            string text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new MobileServiceInvalidOperationException(ErrorMessage(response, text), request, response);
            return text;
        }

        private static JToken Parse(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        /// <summary>
        /// The "message" or "error" of a JSON error body, else the status line.
        /// </summary>
        private static string ErrorMessage(HttpResponseMessage response, string text)
        {
            try
            {
                var json = Parse(text) as JObject;
                string message = (string)(json?["message"] ?? json?["error"]);
                if (!string.IsNullOrEmpty(message))
                    return message;
            }
            catch (JsonException)
            {
            }
            return $"The request could not be completed. ({(int)response.StatusCode} {response.ReasonPhrase})";
        }

        private static HttpMessageHandler CreatePipeline(HttpMessageHandler[] handlers)
        {
            HttpMessageHandler pipeline = null;
            for (int i = handlers.Length - 1; i >= 0; i--)
            {
                HttpMessageHandler handler = handlers[i];
                if (handler == null)
                    continue;
                if (pipeline == null)
                {
                    var last = handler as DelegatingHandler;
                    if (last != null && last.InnerHandler == null)
                        last.InnerHandler = new HttpClientHandler();
                }
                else
                {
                    var delegating = handler as DelegatingHandler;
                    if (delegating == null)
                        throw new ArgumentException("Every handler but the last must be a DelegatingHandler.", nameof(handlers));
                    delegating.InnerHandler = pipeline;
                }
                pipeline = handler;
            }
            return pipeline ?? new HttpClientHandler();
        }
    }
}
