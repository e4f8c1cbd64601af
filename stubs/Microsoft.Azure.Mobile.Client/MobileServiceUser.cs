// Stand-in for Microsoft.WindowsAzure.MobileServices.MobileServiceUser (Azure Mobile Apps client):
// the signed-in session a MobileServiceClient sends.
namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// A signed-in user of the backend and the session token sent with each request.
    /// </summary>
    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }

        public string MobileServiceAuthenticationToken { get; set; }
    }
}
