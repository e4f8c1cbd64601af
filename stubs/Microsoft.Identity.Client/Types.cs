// Stand-in for Microsoft.Identity.Client (MSAL 1.x): the signed-in account, the sign-in result, the UI parent and the errors.
using System;

namespace Microsoft.Identity.Client
{
    /// <summary>
    /// A signed-in account.
    /// </summary>
    public interface IUser
    {
        /// <summary>
        /// The account's e-mail.
        /// </summary>
        string DisplayableId { get; }

        string Name { get; }

        /// <summary>
        /// The account's object id.
        /// </summary>
        string Identifier { get; }
    }

    internal class User : IUser
    {
        public User(string identifier, string displayableId, string name)
        {
            Identifier = identifier;
            DisplayableId = displayableId;
            Name = name;
        }

        public string DisplayableId { get; }

        public string Name { get; }

        public string Identifier { get; }
    }

    /// <summary>
    /// The tokens of a sign-in.
    /// </summary>
    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, string idToken, string uniqueId, DateTimeOffset expiresOn, IUser user)
        {
            AccessToken = accessToken;
            IdToken = idToken;
            UniqueId = uniqueId;
            ExpiresOn = expiresOn;
            User = user;
        }

        public string AccessToken { get; }

        public string IdToken { get; }

        /// <summary>
        /// The account's object id.
        /// </summary>
        public string UniqueId { get; }

        public DateTimeOffset ExpiresOn { get; }

        public IUser User { get; }
    }

    /// <summary>
    /// What the sign-in page is shown over (the platform's activity or window).
    /// </summary>
    public class UIParent
    {
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage)
            : base(errorMessage)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    /// <summary>
    /// An error on the device's side of the sign-in.
    /// </summary>
    public class MsalClientException : MsalException
    {
        /// <summary>
        /// The user closed the sign-in page.
        /// </summary>
        public const string AuthenticationCanceledError = "authentication_canceled";

        public MsalClientException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }
    }

    /// <summary>
    /// A token cannot be had without the user: an interactive sign-in is needed.
    /// </summary>
    public class MsalUiRequiredException : MsalException
    {
        public const string NoTokensFoundError = "no_tokens_found";

        public const string UserNullError = "user_null";

        public MsalUiRequiredException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }
    }
}
