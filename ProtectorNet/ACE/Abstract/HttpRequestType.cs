/*
 * HTTP methods for a request; GET is 0 and so the default.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum HttpRequestType
    {
        GET,
        PUT,
        POST,
        OPTIONS,
        DELETE,

        // The names the web trigger controller uses.
        Get = GET,
        Put = PUT,
        Post = POST,
        Options = OPTIONS,
        Delete = DELETE
    }


}
