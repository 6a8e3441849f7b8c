using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ProtectorNet.SSLHelper
{
    public interface ICertificateManager
    {
        /// <summary>
        /// Null when no certificate is configured or none is found.
        /// </summary>
        public Task<CertificateInfo?> GetActiveCertificate();

        // Property to determine whether the platform allows the keystore
        public bool HasStore { get; } 

        /// <summary>
        /// useCertStore is honoured only where an implementation reads it.
        /// </summary>
        public Task UpdateCertificate(X509Certificate2 certificate, bool useCertStore = false, X509Certificate2? caCert = null);

        // Load the pfx certificate file info memory and calls UpdateCertificate
        public Task UpdateCertificateFromPFX(byte[] pfxFile, string? password = null);

        // Load the pem certificate file info memory and calls UpdateCertificate
        public Task UploadCertificateFromPEM(byte[] certFile, byte[] keyFile);
    }
}
