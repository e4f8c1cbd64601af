// Stand-in for Microsoft.Identity.Client (MSAL 1.x): PublicClientApplication, sign-in through the identity service.
// There is no identity service here: the account signed in is the one the settings PRIVARO_USER_NAME and
// PRIVARO_USER_EMAIL name. With no e-mail set the sign-in is cancelled, as when the user closes the sign-in page.
// Tokens are unsigned JWTs (header.payload.) whose claims carry the name, the e-mail (emails) and a stable
// object id (oid) made from the e-mail. Signed-in accounts are kept in memory for this application object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public class PublicClientApplication
    {
        private readonly object gate = new object();
        private readonly List<User> users = new List<User>();

        private readonly string clientId;
        private readonly string authority;

        public PublicClientApplication(string clientId, string authority)
        {
            this.clientId = clientId;
            this.authority = authority;
        }

        public string RedirectUri { get; set; }

        /// <summary>
        /// The accounts signed in, as a snapshot.
        /// </summary>
        public IEnumerable<IUser> Users
        {
            get
            {
                lock (gate)
                    return users.ToArray();
            }
        }

        /// <summary>
        /// Forgets a signed-in account, so it needs an interactive sign-in again.
        /// </summary>
        public void Remove(IUser user)
        {
            if (user == null)
                return;
            lock (gate)
                users.RemoveAll(u => u.Identifier == user.Identifier);
        }

        /// <summary>
        /// The interactive sign-in: signs in the account the settings name.
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenAsync(IEnumerable<string> scopes, UIParent parent)
        {
            return AcquireTokenAsync(scopes, null, parent);
        }

        /// <summary>
        /// The interactive sign-in, proposing <paramref name="user"/>: signs in the account the
        /// settings name.
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenAsync(IEnumerable<string> scopes, IUser user, UIParent parent)
        {
            string email = Environment.GetEnvironmentVariable("PRIVARO_USER_EMAIL");
            if (string.IsNullOrWhiteSpace(email))
                return Task.FromException<AuthenticationResult>(
                    new MsalClientException(MsalClientException.AuthenticationCanceledError, "User canceled authentication"));
            email = email.Trim();
            string name = Environment.GetEnvironmentVariable("PRIVARO_USER_NAME");
            if (string.IsNullOrWhiteSpace(name))
                name = email;
            var signedIn = new User(ObjectId(email), email, name.Trim());
            lock (gate)
            {
                users.RemoveAll(u => u.Identifier == signedIn.Identifier);
                users.Add(signedIn);
            }
            return Task.FromResult(Issue(scopes, signedIn));
        }

        public Task<AuthenticationResult> AcquireTokenSilentAsync(IEnumerable<string> scopes, IUser user)
        {
            return AcquireTokenSilentAsync(scopes, user, authority, false);
        }

        /// <summary>
        /// A new token for an account already signed in, with no user interaction; throws
        /// <see cref="MsalUiRequiredException"/> when the account is not signed in.
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenSilentAsync(IEnumerable<string> scopes, IUser user, string authority, bool forceRefresh)
        {
            if (user == null)
                return Task.FromException<AuthenticationResult>(
                    new MsalUiRequiredException(MsalUiRequiredException.UserNullError, "Null user was passed in AcquiretokenSilent API"));
            User known;
            lock (gate)
                known = users.FirstOrDefault(u => u.Identifier == user.Identifier);
            if (known == null)
                return Task.FromException<AuthenticationResult>(
                    new MsalUiRequiredException(MsalUiRequiredException.NoTokensFoundError, "No token found for the user"));
            return Task.FromResult(Issue(scopes, known));
        }

        private AuthenticationResult Issue(IEnumerable<string> scopes, User user)
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            DateTimeOffset expiresOn = now.AddHours(1);
            var claims = new Dictionary<string, object>
            {
                ["iss"] = authority,
                ["aud"] = clientId,
                ["iat"] = now.ToUnixTimeSeconds(),
                ["nbf"] = now.ToUnixTimeSeconds(),
                ["exp"] = expiresOn.ToUnixTimeSeconds(),
                ["sub"] = user.Identifier,
                ["oid"] = user.Identifier,
                ["name"] = user.Name,
                ["emails"] = new[] { user.DisplayableId },
            };
            string idToken = Jwt(claims);
            claims["scp"] = string.Join(" ", scopes ?? Enumerable.Empty<string>());
            string accessToken = Jwt(claims);
            return new AuthenticationResult(accessToken, idToken, user.Identifier, expiresOn, user);
        }

        private static string Jwt(Dictionary<string, object> claims)
        {
            string header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { ["alg"] = "none", ["typ"] = "JWT" }));
            string payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims));
            return header + "." + payload + ".";
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// The account's object id: the same e-mail (in any case) always gives the same id.
        /// </summary>
        private static string ObjectId(string email)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
            return new Guid(hash).ToString();
        }
    }
}
