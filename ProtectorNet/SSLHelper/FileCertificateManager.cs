/*
 * Keeps the TLS certificate either as a PFX file or as a reference into the machine store, and
 * records the choice in the web server and system manager options. UpdateCertificate sets
 * CertStore or CertPath on both option objects, clears the other and saves them.
 * GetActiveCertificate reads the web server options back and prefers the store when CertStore is
 * set.
 */
using System;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.IO;

using ProtectorNet.Config.Abstract;

namespace ProtectorNet.SSLHelper
{
    public class FileCertificateManager : BaseCertificateManager
    {
        private readonly IPathLocator _pathLocator;
        private readonly ICertificateStore _certificateStore;
        private readonly WebServerOptions _webServerOptions;
        private readonly SystemManagerOptions _systemManagerOptions;
        private readonly ISettingsManager _settingsManager;
        public override bool HasStore => true;

        public FileCertificateManager(WebServerOptions webServerOptions, SystemManagerOptions systemManagerOptions, ICertificateStore certificateStore, 
            ISettingsManager settingsManager, IPathLocator pathLocator)
        {
            _webServerOptions = webServerOptions;
            _systemManagerOptions = systemManagerOptions;
            _certificateStore = certificateStore;
            _settingsManager = settingsManager;
            _pathLocator = pathLocator;
        }

        public override Task<CertificateInfo?> GetActiveCertificate()
        {
            X509Certificate2? certificate = null;
            X509Certificate2? loadedCertificate = null;
            // When CertStore has a value, CertPath is ignored and CertSubject is expected to be
            // set.
            if (_webServerOptions.CertStore.HasValue) certificate = _certificateStore.FindCertificateBySubject(_webServerOptions.CertStore.Value, _webServerOptions.CertSubject!);
            else if (!string.IsNullOrEmpty(_webServerOptions.CertPath))
            {
                // Path.Combine returns CertPath unchanged when it is rooted; otherwise it resolves
                // it under WebServerPath.
                string certPath = Path.Combine(_pathLocator.WebServerPath, _webServerOptions.CertPath);
                // A missing file yields a null result, not an error.
                if (File.Exists(certPath)) certificate = loadedCertificate = new X509Certificate2(certPath);
            }

            if (certificate == null) return Task.FromResult<CertificateInfo?>(null);
            // Only the certificate loaded from disk is disposed; using on null does nothing, so a
            // store result passes through untouched.
            using (loadedCertificate)
            return Task.FromResult<CertificateInfo?>(new CertificateInfo()
            {
                Subject = certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false),
                Issuer = certificate.GetNameInfo(X509NameType.DnsName, true),
                Expiry = certificate.NotAfter,
                SelfCreated = certificate.FriendlyName.Contains("ProtectorNetWebUI"),
            });
        }

        public override async Task UpdateCertificate(X509Certificate2 certificate, bool useCertStore = false, X509Certificate2? caCert = null)
        {
            // A certificate without a private key is rejected before any option is changed.
            if (!certificate.HasPrivateKey) throw new InvalidOperationException("Certificate does not contain a private key");
            if (useCertStore)
            {
                // Only a reference is recorded: the certificate must already be in the My store
                // under this SAN DNS name for GetActiveCertificate to find it.
                _webServerOptions.CertStore = StoreName.My;
                _webServerOptions.CertSubject = certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false);
                _systemManagerOptions.CertStore = StoreName.My;
                _systemManagerOptions.CertSubject = certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false);

                _webServerOptions.CertPath = null;
                _systemManagerOptions.CertPath = null;
            }
            else
            {
                // Overwrites any earlier certificate file with a PFX that includes the private
                // key; the CA certificate is written only when one is given.
                await File.WriteAllBytesAsync(_pathLocator.CertificatePath, certificate.Export(X509ContentType.Pfx));
                if (caCert != null) await File.WriteAllBytesAsync(_pathLocator.CACertificatePath, caCert.Export(X509ContentType.Pfx));

                _webServerOptions.CertStore = null;
                _systemManagerOptions.CertStore = null;

                _webServerOptions.CertPath = _pathLocator.CertificatePath;
                _systemManagerOptions.CertPath = _pathLocator.CertificatePath;
            }

            // Both option objects are saved after either branch, so the web server and the system
            // manager pick up the same certificate.
            await _settingsManager.Save(_webServerOptions);
            await _settingsManager.Save(_systemManagerOptions);
        }
    }
}
