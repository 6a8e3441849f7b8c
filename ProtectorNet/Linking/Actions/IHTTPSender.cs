/*
 * Sends HTTP requests with a caller-supplied cookie container, timeout, optional credentials and
 * an optional response-size cap. A factory creates the sender instances.
 */
namespace ProtectorNet.Linking.Actions;

using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

public interface IHTTPSender
{
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CookieContainer container, bool allowSelfSignedCert, int timeout, ICredentials? credentials = null, long? maxResponseContent = null);
}

public interface IHTTPSenderFactory
{
    IHTTPSender Create();
}
