/*
 * Runs a background loop that keeps an MQTT connection to the lock vendor's broker alive for one
 * tenant configuration and hands every received message to a caller-supplied callback. StartAsync
 * stores the callback and launches RunLoopAsync on the thread pool. When TLS with a client
 * certificate is on, each pass first obtains a certificate: it builds a CSR from a P-384 key (a
 * persisted CNG key on Windows), posts it over HTTP and pairs the returned certificate with that key. The loop then
 * connects, subscribes and re-checks the connection every ReconnectSeconds. StopAsync cancels the
 * loop, disconnects and releases the key.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Buffers;
using System.Text;
using MQTTnet;
using MQTTnet.Formatter;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

public sealed class DormaEventSource : IIntegrationEventSource
{
    /// <summary>
    /// Total tries per message, including the first, before it is logged as permanently dropped.
    /// </summary>
    private const int MaxMessageAttempts = 3;

    private readonly DormaMqttOptions _opt;
    private readonly ILogger<DormaEventSource> _logger;
    private readonly DormaHttpClient _httpClient;
    /// <summary>
    /// Created afresh by each RunLoopAsync call. StopAsync reads it to disconnect.
    /// </summary>
    private IMqttClient? _client;
    /// <summary>
    /// The background task running RunLoopAsync. A non-completed runner makes StartAsync a no-op.
    /// </summary>
    private Task? _runner;
    /// <summary>
    /// Linked to the token passed to StartAsync, so cancelling either one stops the loop.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Read on every incoming message; a null value makes the message handler return without doing
    /// anything.
    /// </summary>
    private Func<RawIntegrationEvent, CancellationToken, Task>? _onEvent;
    /// <summary>
    /// Set only after a certificate has been fully assembled, so StopAsync disposes only a key that
    /// reached a certificate.
    /// </summary>
    private ECDsa? _ecdsaKey;

    public IntegrationKey IntegrationKey => IntegrationKey.From("Dorma");
    public Guid TenantId => _opt.TenantId;

    public int ConfigId => _opt.ConfigId;

    /// <summary>
    /// Raised with tenant and config id only after every topic subscription has completed.
    /// </summary>
    public event Action<Guid, int>? Connected;

    /// <summary>
    /// Raised for every disconnect the MQTT client reports, including one that follows a failed
    /// connect.
    /// </summary>
    public event Action<Guid, int>? Disconnected;
    public DormaEventSource(
        DormaMqttOptions opt,
        ILogger<DormaEventSource> logger,
        DormaHttpClient httpClient)
    {
        _opt = opt;
        _logger = logger;
        _httpClient = httpClient;
    }

    public Task StartAsync(Func<RawIntegrationEvent, CancellationToken, Task> onEvent, CancellationToken ct)
    {
        // The callback is assigned before the running check, so calling StartAsync again while
        // running still replaces the handler used by the live client.
        _onEvent = onEvent;

        if (_runner is not null && !_runner.IsCompleted)
        {
            _logger.LogWarning("Dorma MQTT already running. Tenant={TenantId}", _opt.TenantId);
            return Task.CompletedTask;
        }

        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Returns before any connection is made. OperationCanceledException caused by this
        // source's own token is swallowed, so awaiting the runner after a stop does not throw.
        _runner = Task.Run(async () =>
        {
            try
            {
                await RunLoopAsync(_cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (_cts.Token.IsCancellationRequested) { }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Dorma MQTT runner crashed. Tenant={TenantId}", _opt.TenantId);
            }
        }, _cts.Token);

        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken ct)
    {
        try
        {
            // The runner is awaited before disconnecting, so the loop cannot reconnect after the
            // disconnect below.
            _cts?.Cancel();
            if (_runner is not null)
                await _runner.ConfigureAwait(false);

            if (_client?.IsConnected == true)
                await _client.DisconnectAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Dorma MQTT stop issue. Tenant={TenantId}", _opt.TenantId);
        }
        finally
        {
            // Runs even if stopping failed, so the ECDsa handle is always released and cleared.
            _ecdsaKey?.Dispose();
            _ecdsaKey = null;
        }
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        var useClientCert = _opt.UseClientCertificate;
        // Null means a certificate must still be fetched. A connect failure resets it to null,
        // which forces a fresh CSR on the next pass.
        List<X509Certificate2>? clientCerts = null;

        var mqttFactory = new MqttClientFactory();
        _client = mqttFactory.CreateMqttClient();

        _client.ConnectedAsync += e =>
        {
            _logger.LogInformation(
                "MQTT connected. Tenant={TenantId} Host={Host}:{Port} SessionPresent={SP}",
                _opt.TenantId, _opt.Host, _opt.Port, e.ConnectResult.IsSessionPresent);
            return Task.CompletedTask;
        };

        // Exceptions from Disconnected subscribers are logged and not rethrown into the MQTT
        // client.
        _client.DisconnectedAsync += e =>
        {
            _logger.LogDebug("MQTT disconnected. Tenant={TenantId} Reason={Reason}", _opt.TenantId, e.Reason);
            try { Disconnected?.Invoke(_opt.TenantId, _opt.ConfigId); }
            catch (Exception ex)
            { _logger.LogWarning(ex, "MQTT Disconnected handler failed. Tenant={TenantId}", _opt.TenantId); }
            return Task.CompletedTask;
        };

        _client.ApplicationMessageReceivedAsync += async e =>
        {
            if (_onEvent is null)
                return;

            // Only the callback is retried. Parsing is pure, so a retry normally fails only if
            // _onEvent throws again. Delays are 200 ms after attempt 1 and 400 ms after attempt 2,
            // and attempt 3 logs a critical drop.
            for (var attempt = 1; attempt <= MaxMessageAttempts; attempt++)
            {
                try
                {
                    var msg = e.ApplicationMessage;
                    var topic = msg?.Topic ?? string.Empty;
                    // A null message or an empty payload yields an empty string instead of a
                    // decode attempt.
                    var bytes = msg?.Payload.ToArray() ?? Array.Empty<byte>();
                    var payload = bytes.Length == 0 ? string.Empty : Encoding.UTF8.GetString(bytes);
                    // For topic "site/Gateway/gw1/Lock/L7/Opened", eventType is "Opened", gateway
                    // is "gw1" and lock is "L7".
                    var eventType = ParseEventType(topic);

                    var raw = new RawIntegrationEvent(
                        _opt.TenantId,
                        IntegrationKey,
                        "Mqtt",
                        topic,
                        payload,
                        DateTime.UtcNow,
                        eventType,
                        ParseSegment(topic, "Gateway"),
                        ParseSegment(topic, "Lock"),
                        null);

                    // The runner's token is passed on, so stopping also cancels an in-flight
                    // callback.
                    await _onEvent(raw, ct).ConfigureAwait(false);
                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogInformation(ex,
                        "MQTT message handling failed. Attempt={A}/{Max} Tenant={T}",
                        attempt, MaxMessageAttempts, _opt.TenantId);

                    if (attempt == MaxMessageAttempts)
                        _logger.LogCritical(
                            "Event permanently dropped after {Max} attempts. Tenant={T}",
                            MaxMessageAttempts, _opt.TenantId);
                    else
                        await Task.Delay(200 * attempt);
                }
            }
        };

        // When the client is already connected, a pass only waits ReconnectSeconds, so this loop
        // doubles as a periodic connection check.
        while (!ct.IsCancellationRequested)
        {
            // 1) Cert al
            if (_opt.UseTls && useClientCert && clientCerts is null)
            {
                try
                {
                    var sub = _opt.CertificateSubject;
                    // A subject "Lock01" becomes "CN=Lock01", while "cn=Lock01" is kept as is. The
                    // resulting string is also the CNG key name, so the same key pair is reused
                    // across restarts.
                    if (!sub.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                        sub = "CN=" + sub;

                    // CNG keys exist on Windows only; elsewhere the key is a new one of the same curve (P-384).
                    var ecdsa = OperatingSystem.IsWindows() ? GetOrCreateEcdsaCngKey(sub) : ECDsa.Create(ECCurve.NamedCurves.nistP384);

                    var certRequest = new CertificateRequest(
                        sub,
                        ecdsa,
                        HashAlgorithmName.SHA256);

                    // Only the PEM-encoded CSR leaves the process. The private key stays in
                    // this process (the CNG key store on Windows).
                    var signingRequestPem = certRequest.CreateSigningRequestPem();

                    // ③ API ile cert iste (CSR gönder, sertifika geri al)
                    var session = _httpClient.CreateSession(_opt.Config);
                    var certRes = await session
                        .PostAsync<CertificateResponseDTO>("api/v1/Certificates", signingRequestPem, ct)
                        .ConfigureAwait(false);

                    var clientCert = X509Certificate2.CreateFromPem(certRes.Certificate);

                    // Joins the issued certificate with the private key, which TLS client
                    // authentication needs.
                    var finalClientCert = clientCert.CopyWithPrivateKey(ecdsa);

                    // The client certificate comes first, followed by each CA certificate from the
                    // response chain.
                    clientCerts = new List<X509Certificate2> { finalClientCert };

                    // Chain'deki CA certlerini ekle
                    foreach (var caCertPem in certRes.Chain)
                    {
                        var caCert = X509Certificate2.CreateFromPem(caCertPem);
                        clientCerts.Add(caCert);
                    }

                    _ecdsaKey = ecdsa;

                    _logger.LogDebug(
                        "mTLS cert ready. Tenant={TenantId} Count={Count}",
                        _opt.TenantId, clientCerts.Count);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
                catch (Exception ex)
                {
                    // A failed fetch skips the connect step and retries after 30 s. Cancellation
                    // during the wait ends the loop.
                    _logger.LogError(ex, "mTLS cert fetch failed, retry in 30s. Tenant={TenantId}", _opt.TenantId);
                    try { await Task.Delay(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false); }
                    catch (OperationCanceledException) { break; }
                    continue;
                }
            }

            // 2) Client options
            var builder = new MqttClientOptionsBuilder()
                .WithTcpServer(_opt.Host, _opt.Port)
                .WithClientId(_opt.ClientId)
                .WithCleanSession(true)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(20))
                .WithProtocolVersion(MqttProtocolVersion.V311);

            if (!string.IsNullOrWhiteSpace(_opt.Username))
                builder = builder.WithCredentials(_opt.Username, _opt.Password);

            if (_opt.UseTls)
            {
                builder = builder.WithTlsOptions(tls =>
                {
                    tls.UseTls(true);
                    tls.WithAllowUntrustedCertificates(_opt.AllowUntrustedCertificates)
                        .WithIgnoreCertificateChainErrors(_opt.AllowUntrustedCertificates);
                    if (useClientCert)
                    {
                        // Step 1 continues the loop until certificates are loaded, so with TLS and
                        // a client certificate both enabled this list is filled when the options
                        // are built.
                        if (clientCerts is null || clientCerts.Count == 0)
                            throw new InvalidOperationException("Client certificate required but not loaded.");
                        tls.WithClientCertificates(clientCerts);
                    }
                });
            }

            var options = builder.Build();

            try
            {
                if (_client is null)
                    return;

                // 3) Connect
                if (!_client.IsConnected)
                {
                    _logger.LogInformation(
                        "MQTT connecting. Host={Host}:{Port} TLS={Tls} User={User} ClientId={ClientId} Tenant={TenantId}",
                        _opt.Host, _opt.Port, _opt.UseTls,
                        string.IsNullOrWhiteSpace(_opt.Username) ? "(none)" : _opt.Username,
                        _opt.ClientId, _opt.TenantId);

                    try { await _client.ConnectAsync(options, ct).ConfigureAwait(false); }
                    catch (MQTTnet.Exceptions.MqttCommunicationException mcex)
                    {
                        _logger.LogWarning(mcex,
                            "MQTT communication error. Host={Host}:{Port} Tenant={TenantId}",
                            _opt.Host, _opt.Port, _opt.TenantId);
                        throw;
                    }

                    // ConnectAsync can return while IsConnected is false. Subscriptions still run
                    // in that case.
                    string statusMessage = _client.IsConnected
                        ? "Connected OK. Tenant={TenantId}"
                        : "ConnectAsync returned but IsConnected=false. Tenant={TenantId}";

                    _logger.LogInformation(statusMessage, _opt.TenantId);

                    // 4) Subscribe
                    var topics = _opt.Topics
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .Select(x => x.Trim())
                        .Distinct(StringComparer.Ordinal)
                        .ToList();
                    // Topics are trimmed, blank entries are dropped and exact duplicates are
                    // removed before subscribing. For example, " a/# ", "a/#" and "" give one
                    // subscription, "a/#", with QoS 1.
                    foreach (var t in topics)
                    {
                        var sub = mqttFactory.CreateSubscribeOptionsBuilder()
                            .WithTopicFilter(f => f.WithTopic(t).WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce))
                            .Build();
                        await _client.SubscribeAsync(sub, ct).ConfigureAwait(false);
                        _logger.LogInformation("Subscribed. Tenant={TenantId} Topic={Topic}", _opt.TenantId, t);
                    }

                    // Exceptions from Connected subscribers are logged so they do not count as a
                    // connect failure.
                    try { Connected?.Invoke(_opt.TenantId, _opt.ConfigId); }
                    catch (Exception ex)
                    { _logger.LogWarning(ex, "MQTT Connected handler failed. Tenant={TenantId}", _opt.TenantId); }
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
            catch (Exception ex)
            {
                // Walks to the innermost exception. A wrapped socket error logs as "outer message
                // → [SocketException] inner message".
                var root = ex;
                while (root.InnerException is not null)
                    root = root.InnerException;

                var reason = ReferenceEquals(root, ex)
                    ? ex.Message
                    : $"{ex.Message} → [{root.GetType().Name}] {root.Message}";

                _logger.LogError(ex,
                    "MQTT connect failed — Host={Host}:{Port} TLS={Tls} Tenant={TenantId}: {Reason} Retry in {Sec}s.",
                    _opt.Host, _opt.Port, _opt.UseTls, _opt.TenantId, reason, _opt.ReconnectSeconds);

                // The next pass requests a new certificate from the same persisted key.
                clientCerts = null;

                if (_client is not null)
                {
                    // Ensures a half-open client is torn down before the wait and the next connect
                    // attempt. Errors here are ignored.
                    try { await _client.DisconnectAsync().ConfigureAwait(false); }
                    catch { }
                }
            }

            // 5) Bekle, sonra tekrar kontrol et
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(_opt.ReconnectSeconds), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    private static string? ParseEventType(string topic)
    {
        var parts = topic.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // The last non-empty segment is the event type. "a/b/" gives "b", and an empty topic gives
        // null.
        return parts.Length == 0 ? null : parts[^1];
    }

    private static string? ParseSegment(string topic, string prefix)
    {
        var parts = topic.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // The loop stops one short of the end, so a prefix in the last position has no value and
        // yields null. The match ignores case.
        for (int i = 0; i < parts.Length - 1; i++)
            if (parts[i].Equals(prefix, StringComparison.OrdinalIgnoreCase))
                return parts[i + 1];
        return null;
    }

    private static ECDsaCng GetOrCreateEcdsaCngKey(string keyName)
    {
        // Opens the named persisted key if present. A key with any algorithm other than P-384 is
        // deleted and recreated.
        if (CngKey.Exists(keyName))
        {
            var existing = CngKey.Open(keyName);
            if (existing.Algorithm == CngAlgorithm.ECDsaP384)
                return new ECDsaCng(existing);
            existing.Delete();
        }

        var creationParams = new CngKeyCreationParameters
        {
            ExportPolicy = CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport,
            KeyUsage = CngKeyUsages.AllUsages,
            KeyCreationOptions = CngKeyCreationOptions.None
        };
        // Sets the key length to 384 bits to match the P-384 algorithm.
        creationParams.Parameters.Add(new CngProperty("Length", BitConverter.GetBytes(384), CngPropertyOptions.None));

        // Creates a named, persisted key, so it survives process restarts and is found by
        // CngKey.Exists next time.
        var key = CngKey.Create(CngAlgorithm.ECDsaP384, keyName, creationParams);
        return new ECDsaCng(key);
    }
}
