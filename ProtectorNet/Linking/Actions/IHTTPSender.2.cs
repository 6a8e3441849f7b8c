/*
 * Sends one HTTP request using a caller-supplied cookie container, self-signed certificate choice,
 * int timeout and optional credentials.
 */
using System.Net;

namespace ProtectorNet.Linking.Actions
{

    public interface IHTTPSender
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CookieContainer container, bool allowSelfSignedCert, int timeout, ICredentials credentials = null);
    }
}
