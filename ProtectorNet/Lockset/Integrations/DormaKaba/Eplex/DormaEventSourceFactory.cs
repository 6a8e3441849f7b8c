/*
 * Turns one tenant session's lock configuration into broker connection options and wraps them in a
 * new event source that shares this factory's HTTP client and logger.
 */
using System;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

public sealed class DormaEventSourceFactory : IDormaEventSourceFactory
{
    /// <summary>
    /// Injected once and handed to every source this factory creates, so the factory itself keeps
    /// no per-session state.
    /// </summary>
    private readonly DormaHttpClient _httpClient;
    private readonly Microsoft.Extensions.Logging.ILogger<DormaEventSource> _logger;

    public DormaEventSourceFactory(DormaHttpClient httpClient,
        Microsoft.Extensions.Logging.ILogger<DormaEventSource> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public IIntegrationEventSource Create(DormaTenantSession session)
    {
        // A null host throws and names the config, and port text that doesn't parse as an integer
        // becomes 8883. A blank username or password each falls back separately to the client id
        // or secret, and the "Gateway/#" wildcard subscribes to every topic beneath Gateway.
        var o = new DormaMqttOptions
        {
            TenantId = session.TenantId,
            ConfigId = session.ConfigId,

            Host = session.Config.MqttHost ?? throw new InvalidOperationException(
                $"MqttHost is required. ConfigId={session.ConfigId}"),
            Port = int.TryParse(session.Config.MqttPort.ToString(), out var porti) ? porti : 8883,
            UseTls = session.Config.MqttUseTls,

            UseClientCertificate = session.Config.MqttUseClientCert,
            CertificateSubject = session.Config.MqttCertSubject,

            Username = string.IsNullOrWhiteSpace(session.Config.MqttUsername)
                ? session.Config.ClientId
                : session.Config.MqttUsername,
            Password = string.IsNullOrWhiteSpace(session.Config.MqttPassword)
                ? session.Config.ClientSecret
                : session.Config.MqttPassword,

            AllowUntrustedCertificates = session.Config.AllowUntrustedCertificates,

            ClientId = $"protectornet-{session.TenantId:N}-{session.ConfigId}",
            Config = session.Config,
            UseMqttV500 = true,
            Topics = new[] { "Gateway/#" }
        };

        // Every call builds a fresh source, so calling twice for one session yields two
        // independent sources.
        return new DormaEventSource(o, _logger, _httpClient);
    }
}
