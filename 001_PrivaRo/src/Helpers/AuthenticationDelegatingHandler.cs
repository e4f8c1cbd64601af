/*
 * A message handler in the HttpClient pipeline that builds a copy of each outgoing request before
 * passing the request on to the next handler. The copy takes the method, URI, version, body,
 * content headers, request headers and properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace PrivaRo.Helpers
{
    class AuthenticationDelegatingHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {

            await CloneHttpRequestMessageAsync(request);

            return await base.SendAsync(request, cancellationToken);

        }

        public static async Task<HttpRequestMessage> CloneHttpRequestMessageAsync(HttpRequestMessage req)
        {
            HttpRequestMessage clone = new HttpRequestMessage(req.Method, req.RequestUri);

            //// Copy the request's content (via a MemoryStream) into the cloned object
            var ms = new MemoryStream();
            // The body is read into memory and rewound to position 0, so the copy's StreamContent
            // reads from the first byte rather than from the end.
            if (req.Content != null)
            {
                await req.Content.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;
                clone.Content = new StreamContent(ms);

                // Copy the content headers
                if (req.Content.Headers != null)
                    foreach (var h in req.Content.Headers)
                        clone.Content.Headers.Add(h.Key, h.Value);
            }


            clone.Version = req.Version;

            // The clone starts with no properties, so Add cannot hit a duplicate key here.
            foreach (KeyValuePair<string, object> prop in req.Properties)
                clone.Properties.Add(prop);

            // TryAddWithoutValidation copies values without re-parsing them, and it skips any
            // header it refuses instead of throwing.
            foreach (KeyValuePair<string, IEnumerable<string>> header in req.Headers)
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

            return clone;
        }
    }
}
