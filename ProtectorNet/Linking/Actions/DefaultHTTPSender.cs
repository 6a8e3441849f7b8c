/*
 * The IHTTPSender that actions use unless the container registers another: one HttpClient per
 * request over the caller's cookie container, optionally trusting self-signed certificates, with
 * the timeout in seconds (0 or less keeps HttpClient's default), optional credentials and an
 * optional cap on the response body (0 or null for none).
 */
namespace ProtectorNet.Linking.Actions;

using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

public class DefaultHTTPSender : IHTTPSender
{
    public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CookieContainer container, bool allowSelfSignedCert, int timeout, ICredentials? credentials = null, long? maxResponseContent = null)
    {
        var handler = new HttpClientHandler
        {
            CookieContainer = container ?? new CookieContainer(),
            UseCookies = true,
            Credentials = credentials
        };
        if (allowSelfSignedCert)
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;

        using var client = new HttpClient(handler, true);
        if (timeout > 0)
            client.Timeout = TimeSpan.FromSeconds(timeout);
        if (maxResponseContent > 0)
            client.MaxResponseContentBufferSize = maxResponseContent.Value;

        // The body is read into the response before the client goes, so the caller can still read it.
        return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
    }
}
