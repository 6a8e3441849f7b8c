/*
 * Reads an HTTP method name ("GET", "post", ...) as an HttpRequestType, ignoring case; a method
 * the enum does not name throws.
 */
using System;

namespace ProtectorNet.ACE.Abstract
{
    public static class HttpRequestTypeExtensions
    {
        public static HttpRequestType FromString(string method)
        {
            return Enum.Parse<HttpRequestType>(method.ToUpperInvariant());
        }
    }
}
