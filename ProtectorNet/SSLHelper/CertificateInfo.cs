/*
 * Carries a certificate's subject, issuer, expiry and self-generated flag from the store and
 * managers to callers.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.SSLHelper
{
    public class CertificateInfo
    {
        public string? Subject { get; set; }
        public string? Issuer { get; set; }
        public DateTime Expiry { get; set; }
        public bool SelfCreated { get; set; }
    }
}
