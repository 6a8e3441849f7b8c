/*
 * Exception for a tenant that cannot be used, holding the message and optionally the related
 * subdomain.
 */
using System;

namespace ProtectorNet.MultiTenant.Abstract
{
    public class InvalidTenantException : Exception
    {
        public string Subdomain { get; private set; }

        public InvalidTenantException(string errorMessage, string subDomain = null) : base(errorMessage) { Subdomain = subDomain; }
    }
}
