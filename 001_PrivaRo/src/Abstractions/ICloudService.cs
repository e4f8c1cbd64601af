using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PrivaRo.Models;

namespace PrivaRo.Abstractions
{
    /// <summary>
    /// The backend web API. Calls made without an open session, or with one the backend no
    /// longer knows, raise UnauthorizedAccessException (HTTP 401); an empty answer gives null.
    /// </summary>
    public interface ICloudService
    {
        /// <summary>
        /// Opens a session with the token the sign-in service gave (its IdToken) and returns the
        /// backend's record of that account, created on its first sign-in.
        /// </summary>
        Task<User> LoginAsync(string idToken);

        Task<JToken> InvokeApiAsync(string apiName, HttpMethod method);

        /// <summary>
        /// Sends body as JSON with any method, DELETE included.
        /// </summary>
        Task<JToken> InvokeApiAsync(string apiName, object body, HttpMethod method);

        /// <summary>
        /// Closes the session; later calls raise UnauthorizedAccessException until the next login.
        /// </summary>
        Task LogoutAsync();
    }
}
