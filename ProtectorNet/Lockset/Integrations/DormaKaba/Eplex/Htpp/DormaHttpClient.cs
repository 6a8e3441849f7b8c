/*
 * Makes the API sessions of the vendor's cloud: one per integration config, from its JSON or its
 * parsed form (the JSON as stored, encrypted, or decrypted: callers hand on both). Every session sends through the named HttpClient "DormaKaba" that the lockset
 * integration's start registers.
 */
using System.Net.Http;
using System.Text.Json;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;

public sealed class DormaHttpClient
{
    /// <summary>As the bootstrapper reads the config: camelCase names, numbers also as text (the connection update writes mqttPort so).</summary>
    private static readonly JsonSerializerOptions JsonOpts = new(JsonSerializerDefaults.Web);
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly LocksetConfigJsonCrypto _crypto;

    public DormaHttpClient(IHttpClientFactory httpClientFactory, LocksetConfigJsonCrypto crypto)
    {
        _httpClientFactory = httpClientFactory;
        _crypto = crypto;
    }

    /// <summary>
    /// The config's JSON (baseUrl, clientId, clientSecret, ...), decrypted here where it comes as stored.
    /// </summary>
    public DormaApiSession CreateSession(string configJson) =>
        CreateSession(JsonSerializer.Deserialize<DormaIntegrationConfig>(_crypto.IsEncrypted(configJson) ? _crypto.Decrypt(configJson) : configJson, JsonOpts)
            ?? throw new InvalidOperationException("The E-Plex configuration is empty."));

    public DormaApiSession CreateSession(DormaIntegrationConfig config)
    {
        if (string.IsNullOrWhiteSpace(config?.BaseUrl))
            throw new InvalidOperationException("The E-Plex configuration has no baseUrl.");
        return new DormaApiSession(_httpClientFactory.CreateClient("DormaKaba"), config);
    }
}
