/*
 * Creates RSA key pairs and X.509 certificates with BouncyCastle and converts them into .NET
 * X509Certificate2 objects. GenerateCertificate first builds a fresh self-signed root through
 * GenerateRootCertificate and optionally adds it to the machine Root store. It then issues a leaf
 * certificate for the subject, signed with the root's private key, which comes back through the
 * ref parameter. One SecureRandom instance feeds key generation, serial numbers, signatures and
 * the random part of the root's name. On Windows, certificates get a friendly name containing
 * friendlyName, which the store uses to recognise generated certificates.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography.X509Certificates;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto.Parameters;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ProtectorNet.SSLHelper
{
    public class CertificateGenerator : ICertificateGenerator
    {
        /// <summary>
        /// Must match CertificateStore.friendlyName, since generated certificates are listed and
        /// deleted by this substring.
        /// </summary>
        public const string friendlyName = "ProtectorNetWebUI";
        private readonly ICertificateStore _certificateStore;

        public CertificateGenerator(ICertificateStore certificateStore)
        {
            _certificateStore = certificateStore;
        }

        readonly SecureRandom random = new SecureRandom(new CryptoApiRandomGenerator());

        /// <summary>
        /// Internal calls get 2048 bits from this default; calls through ICertificateGenerator get
        /// its declared 4096 instead, because C# takes default arguments from the static type of
        /// the call.
        /// </summary>
        public AsymmetricCipherKeyPair GenerateKeypair(int keySize = 2048)
        {
            RsaKeyPairGenerator rsaGenerator = new RsaKeyPairGenerator();
            rsaGenerator.Init(new KeyGenerationParameters(random, keySize));
            return rsaGenerator.GenerateKeyPair();
        }

        public X509Certificate2 GenerateRootCertificate(string subject, ref AsymmetricKeyParameter privateKey)
        {
            if (string.IsNullOrEmpty(subject))
                throw new ArgumentNullException(nameof(subject), "A subject must be provided to generate a certificate");

            var keyPair = GenerateKeypair();

            // The Certificate Generator
            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();

            // The serial is a random 120-bit probable prime, so it is positive and fits the
            // 20-byte limit for X.509 serial numbers.
            certificateGenerator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            certificateGenerator.SetSubjectDN(new X509Name("CN=" + subject));
            // Issuer equals subject, which makes the certificate self-signed; GenerateCertificate
            // reuses this exact name as the leaf's issuer.
            certificateGenerator.SetIssuerDN(new X509Name("CN=" + subject));
            certificateGenerator.SetNotAfter(DateTime.Today.AddYears(20));
            certificateGenerator.SetNotBefore(DateTime.Today.AddDays(-1));
            certificateGenerator.SetPublicKey(keyPair.Public);
            certificateGenerator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(keyPair.Public));
            // Only subjects containing the literal marker get a critical KeyUsage limited to
            // certificate and CRL signing; other roots carry no KeyUsage extension.
            if (subject.Contains("Fenlefen"))
                certificateGenerator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));

            ISignatureFactory signatureFactory = new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random);

            // finally create certificate
            var cert = certificateGenerator.Generate(signatureFactory);

            // The private key leaves through the ref parameter; the returned certificate holds
            // only the public key.
            privateKey = keyPair.Private;
            var certificate = new X509Certificate2(cert.GetEncoded());
            // FriendlyName can only be assigned on Windows; other platforms throw from the setter.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                certificate.FriendlyName = $"cn={subject.ToLower()}, cn={friendlyName}";

            return certificate;
        }

        public X509Certificate2 GenerateCertificate(string subject, TimeSpan validity, bool storeCA, out X509Certificate2 caCert)
        {
            var keyPair = GenerateKeypair();

            // The Certificate Generator
            AsymmetricKeyParameter? privateKey = null;
            // The root name is the lowercased subject, the text CA and a random int that may be
            // negative; for example, subject Host.Local with a draw of -42 gives host.localCA-42.
            var caCertSubject = subject.ToLower() + "CA" + random.NextInt().ToString();
            if (subject.Contains("Fenlefen"))
                caCertSubject = "Fenlefen Websocket Root Certificate 1234";
            // Fills privateKey with the root's private key, which then signs the leaf below.
            caCert = GenerateRootCertificate(caCertSubject, ref privateKey);
            if (storeCA) _certificateStore.AddCertToStore(caCert, StoreName.Root);

            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();

            // The SAN keeps the subject's original case while the CN is lowercased; the store
            // looks certificates up by this SAN DNS name.
            Asn1Encodable[] subjectAlternativeNames = new Asn1Encodable[]
            {
                new GeneralName(GeneralName.DnsName, subject),
            };
            DerSequence subjectAlternativeNamesExtension = new DerSequence(subjectAlternativeNames);

            // Subject Alternative Names
            certificateGenerator.AddExtension(X509Extensions.SubjectAlternativeName,
                false, subjectAlternativeNamesExtension);

            certificateGenerator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            certificateGenerator.SetSubjectDN(new X509Name("CN=" + subject.ToLower()));
            // Must equal the root's subject exactly, random suffix included, so the chain to the
            // root can be built.
            certificateGenerator.SetIssuerDN(new X509Name("CN=" + caCertSubject));
            certificateGenerator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(DotNetUtilities.FromX509Certificate(caCert)));
            certificateGenerator.SetNotAfter(DateTime.Today.Add(validity));
            certificateGenerator.SetNotBefore(DateTime.Today.AddDays(-1));
            certificateGenerator.SetPublicKey(keyPair.Public);
            if (subject.Contains("Fenlefen"))
                certificateGenerator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment));

            ISignatureFactory signatureFactory = new Asn1SignatureFactory("SHA256WITHRSA", privateKey, random);

            // finally create certificate
            var cert = certificateGenerator.Generate(signatureFactory);
            // Built from the encoded certificate alone, so at this point it has no private key.
            var certificate = new X509Certificate2(cert.GetEncoded(), (string?)null,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Need to do this for windows, for some reason
                // https://stackoverflow.com/questions/72942578/keycontainer-does-not-exist-when-new-x509certificate2-with-a-private-key-generat
                PrivateKeyInfo info = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private);
                // Parses the BouncyCastle private key again as a PKCS#1 RSAPrivateKey structure,
                // so a full CRT parameter set can be rebuilt before it becomes a .NET RSA key.
                var asn1PrivateKey = (Asn1Sequence)Asn1Object.FromByteArray(info.ParsePrivateKey().GetDerEncoded());
                var privateKeyStructure = RsaPrivateKeyStructure.GetInstance(asn1PrivateKey);

                var privateKeyParam = new RsaPrivateCrtKeyParameters(
                privateKeyStructure.Modulus, privateKeyStructure.PublicExponent, privateKeyStructure.PrivateExponent, privateKeyStructure.Prime1, privateKeyStructure.Prime2,
                privateKeyStructure.Exponent1, privateKeyStructure.Exponent2, privateKeyStructure.Coefficient);

                certificate = certificate.CopyWithPrivateKey(DotNetUtilities.ToRSA(privateKeyParam));
                certificate.FriendlyName = $"cn={subject.ToLower()}, cn={friendlyName}";
            }
            else
            {
                // Outside Windows the key is attached straight from the BouncyCastle parameters,
                // and the certificate is returned without a friendly name.
                var rsa = System.Security.Cryptography.RSA.Create();
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters(keyPair.Private as RsaPrivateCrtKeyParameters));

                return certificate.CopyWithPrivateKey(rsa);
            }

            return certificate;
        }
    }
}
