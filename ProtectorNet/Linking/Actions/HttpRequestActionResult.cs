/*
 * Carries the outcome of a web request step; the constructor copies the response headers, while
 * the status code and wrapped content are assigned afterwards.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ContentWrappers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ProtectorNet.Linking.Actions;

public class HttpRequestActionResult: IActionResult
{
    public HttpRequestActionResult(HttpResponseHeaders headers)
    {
        // Keeps only the first value of each header, so a header sent twice appears once.
        Headers = headers.ToDictionary(a => a.Key, a => (object)a.Value.FirstOrDefault());
    }

    public HttpStatusCode StatusCode { get; set; }
    public IContentWrapper Content { get; set; }
    public IDictionary<string, object> Headers { get; set; }
}
