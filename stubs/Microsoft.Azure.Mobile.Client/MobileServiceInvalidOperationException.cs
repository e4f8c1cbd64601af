// Stand-in for Microsoft.WindowsAzure.MobileServices.MobileServiceInvalidOperationException (Azure
// Mobile Apps client): a call the backend answered with an error status.
using System;
using System.Net.Http;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Raised when the backend answers with a status other than success; Response tells which.
    /// </summary>
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request, HttpResponseMessage response)
            : base(message)
        {
            Request = request;
            Response = response;
        }

        public HttpRequestMessage Request { get; private set; }

        public HttpResponseMessage Response { get; private set; }
    }
}
