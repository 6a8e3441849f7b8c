/*
 * Holds lock server settings: two ports, a service account name and certificate lookup details.
 * CertStore is nullable, so "not set" differs from every StoreName value.
 */
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Config.Abstract
{
    public class SchlageServerOptions
    {
        public int Port { get; set; } = 7111;
        public int PortHttp { get; set; } = 7110;
        public string Username { get; set; } = "NT SERVICE\\OdysseySchlageServer";
        public StoreName? CertStore { get; set; }
        public string CertSubject { get; set; }
        public string CertPath { get; set; }
    }
}
