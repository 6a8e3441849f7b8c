/*
 * Shared base for certificate managers: it turns an uploaded PFX, or a PEM certificate plus a PEM
 * RSA private key, into one X509Certificate2 that carries its key. It then passes that certificate
 * to the subclass's UpdateCertificate, which decides where it is kept.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ProtectorNet.SSLHelper
{
    public abstract class BaseCertificateManager : ICertificateManager
    {
        public abstract bool HasStore { get; }
        public abstract Task<CertificateInfo> GetActiveCertificate();
        public abstract Task UpdateCertificate(X509Certificate2 certificate, bool useCertStore = false, X509Certificate2? caCert = null);

        public virtual async Task UpdateCertificateFromPFX(byte[] pfxFile, string? password = null)
        {
            // Exportable lets UpdateCertificate export the key again, as the file manager does
            // when it writes a PFX.
            X509Certificate2 cert = new X509Certificate2(pfxFile, password, X509KeyStorageFlags.Exportable);
            await UpdateCertificate(cert);
        }

        public virtual async Task UploadCertificateFromPEM(byte[] certFile, byte[] keyFile)
        {
            X509Certificate2 publicKey = new X509Certificate2(certFile);
            // Splitting on dashes drops the dash runs, so piece 0 is the header label and piece 1
            // the Base64 body, whose line breaks Convert.FromBase64String skips.
            string[] privateKeyPieces = System.Text.Encoding.ASCII.GetString(keyFile).Split("-", StringSplitOptions.RemoveEmptyEntries);
            byte[] privateKey = Convert.FromBase64String(privateKeyPieces[1]);

            using (RSA rsa = RSA.Create())
            {
                int bytesRead;
                // The header label picks the format: PKCS#8 for a plain private key, PKCS#1 for an
                // RSA private key; any other label is rejected.
                if (privateKeyPieces[0] == "BEGIN PRIVATE KEY") rsa.ImportPkcs8PrivateKey(privateKey, out bytesRead);
                else if (privateKeyPieces[0] == "BEGIN RSA PRIVATE KEY") rsa.ImportRSAPrivateKey(privateKey, out bytesRead);
                else throw new ArgumentException("Invalid private key certificate provided");

                await UpdateCertificate(publicKey.CopyWithPrivateKey(rsa));
            } 
        }
    }
}
