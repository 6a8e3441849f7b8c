/*
 * Holds system manager settings: a port, a service account name, and certificate store, subject
 * and path. CertStore is null when no store is given.
 */
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Config.Abstract
{
    public class SystemManagerOptions
    {
        public int Port { get; set; } = 11002;
        public string Username { get; set; } = "NT SERVICE\\ProtectorSysManager";
        public StoreName? CertStore { get; set; }
        public string CertSubject { get; set; }
        public string CertPath { get; set; }
    }
}
