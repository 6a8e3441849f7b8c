/*
 * Connection settings for one tenant's broker subscription. The defaults describe an MQTT 5
 * connection over TLS on port 8883 that uses a client certificate.
 */
using System;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    public sealed class DormaMqttOptions
    {
        /// <summary>
        /// Stays Guid.Empty until a caller sets it.
        /// </summary>
        public Guid TenantId { get; set; } = Guid.Empty;
        public int ConfigId { get; set; }

        public string Host { get; set; } = "localhost";
        public int Port { get; set; } = 8883;
        public string ClientId { get; set; } = "protectornet-dorma-worker";
        public string? Username { get; set; }
        public string? Password { get; set; }
        /// <summary>
        /// "#" is the MQTT multi-level wildcard, so the default covers every topic under Gateway.
        /// </summary>
        public string[] Topics { get; set; } = ["Gateway/#"];
        public int ReconnectSeconds { get; set; } = 5;

        public bool UseTls { get; set; } = true;
        public bool UseMqttV500 { get; set; } = true;
        public bool UseClientCertificate { get; set; } = true;
        /// <summary>
        /// An X.500 subject name.
        /// </summary>
        public string CertificateSubject { get; set; } = "CN=E-Plex MQTT Client";
        public bool AllowUntrustedCertificates { get; set; } = false;
        public DormaIntegrationConfig? Config { get; set; } = default!;
    }
}
