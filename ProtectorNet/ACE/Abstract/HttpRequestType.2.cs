/*
 * HTTP methods a request may use; GET is the default value, zero.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum HttpRequestType
    {
        GET,
        PUT,
        POST,
        OPTIONS,
        DELETE
    }
}
