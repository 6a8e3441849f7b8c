/*
 * Defines the exceptions for a failed session refresh and for an error reply from the device
 * server. Both build their message text from the constructor arguments and keep those values as
 * read-only properties. The tenant and integrator ids are held as strings, and Link is kept but
 * left out of the message text.
 */
using System;
using System.Net;

namespace ProtectorNet.Biometrics.Suprema.Exceptions
{
    public class SessionRefreshException : Exception
    {
        public string TenantId { get; }
        public string IntegratorId { get; }

        public SessionRefreshException(string tenantId, string integratorId)
            : base($"Session could not be refreshed for tenant {tenantId}, integrator {integratorId}")
        {
            TenantId = tenantId;
            IntegratorId = integratorId;
        }
    }

    public class SupremaApiException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public string Code { get; }
        public string SupremaMessage { get; }
        public string Link { get; }

        public SupremaApiException(HttpStatusCode statusCode, string code, string supremaMessage, string link)
            : base($"HTTP Error: {statusCode}, Code: {code}, Message: {supremaMessage}")
        {
            StatusCode = statusCode;
            Code = code;
            SupremaMessage = supremaMessage;
            Link = link;
        }
    }

}
