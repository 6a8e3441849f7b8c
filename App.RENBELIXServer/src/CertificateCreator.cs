/*
 * Creates a one-year certificate, its root certificate and the RSA private key on first run, and
 * writes them under a Certificates folder in the service path as PEM text and DER bytes. The
 * existence of the combined certificate file is the only sign of an earlier run, so the method
 * returns early once that file exists. The key is exported through BouncyCastle's PEM writer into
 * an in-memory stream, and that text is cut at the PEM footer before it is saved.
 */
using NLog;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;
using ProtectorNet.SSLHelper;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace App.RENBELIXServer
{
    public class CertificateCreator
    {
        private readonly Logger _logger;
        private readonly IPathLocator _pathLocator;
        private string _dscfolderPath => Path.Combine(_pathLocator.RENBELIXServicePath, "Certificates");
        /// <summary>
        /// Holds the leaf PEM followed by the root PEM, and is the file whose existence decides
        /// whether generation runs at all.
        /// </summary>
        private string _renbelixCertPath => Path.Combine(_pathLocator.RENBELIXServicePath, "Certificates/renbelixCertificate.crt.2");
        private string _renbelixCertDerPath => Path.Combine(_pathLocator.RENBELIXServicePath, "Certificates/renbelixCert2.der");
        private string _renbelixCaPath => Path.Combine(_pathLocator.RENBELIXServicePath, "Certificates/renbelixCa.der");
        private string _renbelixPemPath => Path.Combine(_pathLocator.RENBELIXServicePath, "Certificates/renbelixPrivateKey.pem");
        /// <summary>
        /// Holds only the root certificate in PEM text, in a file with no extension.
        /// </summary>
        private string _renbelixCAPEMPath => Path.Combine(_pathLocator.RENBELIXServicePath, "Certificates/renbelix");

        private readonly ICertificateGenerator certificateGenerator =
            new CertificateGenerator(null);



        public CertificateCreator(Logger logger)
        {
            _logger = logger;
            _pathLocator = new DeployedPathLocator();
        }
        public void GenerateRENBELIXCertificate()
        {
            if (!Directory.Exists(_dscfolderPath))
                Directory.CreateDirectory(_dscfolderPath);
            
            // Only this one file is checked, so if it exists while the key or DER files are
            // absent, none of them are recreated.
            if (File.Exists(_renbelixCertPath))
                return;
            var certificateName = "RENBELIX Certificate 1234";


            X509Certificate2 certificate, rootCertificate;
            certificate = certificateGenerator.GenerateCertificate(
                certificateName,
                TimeSpan.FromDays(365 * 1),
                false, out rootCertificate);

            char[] csr = PemEncoding.Write("CERTIFICATE", certificate.RawData);

            var cert = new string(csr);


            char[] csrCA = PemEncoding.Write("CERTIFICATE", rootCertificate.RawData);

            var certCA = new string(csrCA);

            // Taken from the generated certificate, so the saved key matches the saved leaf
            // certificate.
            var key = certificate.GetRSAPrivateKey();

            MemoryStream memoryStream = new MemoryStream();
            TextWriter textWriter = new StreamWriter(memoryStream);
            Org.BouncyCastle.OpenSsl.PemWriter pemWriter = new Org.BouncyCastle.OpenSsl.PemWriter(textWriter);
            AsymmetricCipherKeyPair keyPair = Org.BouncyCastle.Security.DotNetUtilities.GetRsaKeyPair(key);
            pemWriter.WriteObject(keyPair.Private);
            textWriter.Flush();
            // GetBuffer returns the whole backing array, which can run past the bytes actually
            // written. Trim removes whitespace but not the unused zero bytes, so the footer search
            // below is what bounds the key text.
            String result = System.Text.Encoding.ASCII.GetString(memoryStream.GetBuffer()).Trim();
            int index = result.IndexOf("-----END RSA PRIVATE KEY-----");
            memoryStream.Close();
            textWriter.Close();

            // 29 is the length of "-----END RSA PRIVATE KEY-----", so the substring ends right
            // after the footer and drops the trailing newline and any unused buffer bytes.
            String pemKey = result.Substring(0, index + 29);
            


            // The leaf certificate comes first and the root second, separated by a single newline.
            File.WriteAllText(_renbelixCertPath, cert + "\n" + certCA);

            File.WriteAllText(_renbelixPemPath, pemKey);
            File.WriteAllText(_renbelixCAPEMPath, certCA);

            // Raw DER bytes of the same two certificates, for readers that expect binary encoding.
            File.WriteAllBytes(_renbelixCertDerPath, certificate.GetRawCertData());
            File.WriteAllBytes(_renbelixCaPath, rootCertificate.GetRawCertData());

        }




    }
}
