using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;
using PrivaRo.Abstractions;
using PrivaRo.Helpers;
using PrivaRo.Models;

namespace PrivaRo.Services
{
    /// <summary>
    /// ICloudService over the Azure Mobile Apps client at Locations.AppServiceUrl (the setting
    /// PRIVARO_API_URL replaces it). The session is kept in a static, so every instance, however
    /// it was created, sends the same one.
    /// </summary>
    public class AzureCloudService : ICloudService
    {
        /// <summary>
        /// Provider name of the login route (/.auth/login/aad).
        /// </summary>
        private const string LoginProvider = "aad";

        private static MobileServiceUser session;

        private readonly MobileServiceClient client;

        public AzureCloudService()
        {
            client = new MobileServiceClient(Locations.AppServiceUrl, new AuthenticationDelegatingHandler());
        }

        public async Task<User> LoginAsync(string idToken)
        {
            if (string.IsNullOrEmpty(idToken))
                throw new UnauthorizedAccessException("There is no sign-in token.");

            var token = new JObject { ["access_token"] = idToken };
            session = await Call(() => client.LoginAsync(LoginProvider, token));

            // The backend keeps one record per account; GET /tables/user answers the caller's.
            JToken user = await InvokeApiAsync("/tables/user", HttpMethod.Get);
            return user?.ToObject<User>();
        }

        public Task<JToken> InvokeApiAsync(string apiName, HttpMethod method)
        {
            return InvokeApiAsync(apiName, null, method);
        }

        public Task<JToken> InvokeApiAsync(string apiName, object body, HttpMethod method)
        {
            JToken json = body == null ? null : body as JToken ?? JToken.FromObject(body);
            return Call(() =>
            {
                client.CurrentUser = session;
                return client.InvokeApiAsync(apiName, json, method, null);
            });
        }

        public async Task LogoutAsync()
        {
            session = null;
            await client.LogoutAsync();
        }

        /// <summary>
        /// Turns the backend's 401 into UnauthorizedAccessException, the exception the view
        /// models catch.
        /// </summary>
        private static async Task<T> Call<T>(Func<Task<T>> call)
        {
            try
            {
                return await call();
            }
            catch (MobileServiceInvalidOperationException ex) when (ex.Response?.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException(ex.Message, ex);
            }
        }
    }
}
