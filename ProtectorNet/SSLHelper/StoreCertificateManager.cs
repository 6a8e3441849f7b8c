/*
 * Manages the certificate only through the machine store named in the web server options. Lookups
 * use that store and CertSubject. Updates add the certificate there when it is missing, then
 * record its SAN DNS name in both option objects and save them.
 */
using ProtectorNet.Config.Abstract;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ProtectorNet.SSLHelper
{
    public class StoreCertificateManager : BaseCertificateManager
    {
        private readonly ICertificateStore _certificateStore;
        private readonly WebServerOptions _webServerOptions;
        private readonly SystemManagerOptions _systemManagerOptions;
        private readonly ISettingsManager _settingsManager;
        public override bool HasStore => true;

        public StoreCertificateManager(ICertificateStore certificateStore, WebServerOptions webServerOptions, SystemManagerOptions systemManagerOptions, ISettingsManager settingsManager)
        {
            _certificateStore = certificateStore;
            _webServerOptions = webServerOptions;
            _systemManagerOptions = systemManagerOptions;
            _settingsManager = settingsManager;
        }

        public override Task<CertificateInfo?> GetActiveCertificate()
        {
            X509Certificate2? certificate = null;
            // Without a configured store, no certificate is active and null is returned.
            if (_webServerOptions.CertStore.HasValue) certificate = _certificateStore.FindCertificateBySubject(_webServerOptions.CertStore.Value, _webServerOptions.CertSubject!);

            if (certificate == null) return Task.FromResult<CertificateInfo?>(null);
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
            // Rejected before the store or the options are touched.
            if (!certificate.HasPrivateKey) throw new InvalidOperationException("Certificate does not contain a private key");

            // CertStore must be set, since reading Value of an empty nullable throws
            // InvalidOperationException; the thumbprint check keeps the same certificate from
            // being added twice.
            if (_certificateStore.FindCertificateByHash(_webServerOptions.CertStore!.Value, certificate.GetCertHashString()) == null)
                _certificateStore.AddCertToStore(certificate, _webServerOptions.CertStore.Value);

            // The SAN DNS name becomes the key that GetActiveCertificate searches the store with.
            _webServerOptions.CertSubject = certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false);
            _systemManagerOptions.CertSubject = certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false);

            // Clearing CertPath leaves the store as the only recorded location in both option
            // objects.
            _webServerOptions.CertPath = null;
            _systemManagerOptions.CertPath = null;

            await _settingsManager.Save(_webServerOptions);
            await _settingsManager.Save(_systemManagerOptions);
        }
    }
}
