/*
 * Contract for building RSA key pairs, self-signed roots and CA-signed leaf certificates; its key
 * size default of 4096 applies to calls made through this interface.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography.X509Certificates;

using Org.BouncyCastle.Crypto;

namespace ProtectorNet.SSLHelper
{
    public interface ICertificateGenerator
    {
        AsymmetricCipherKeyPair GenerateKeypair(int keySize = 4096);
        X509Certificate2 GenerateRootCertificate(string subject, ref AsymmetricKeyParameter privateKey);
        X509Certificate2 GenerateCertificate(string subject, TimeSpan validity, bool storeCA, out X509Certificate2 caCert);
    }
}
