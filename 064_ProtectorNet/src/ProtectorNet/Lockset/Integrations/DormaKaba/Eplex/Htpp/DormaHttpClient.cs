/*
 * Makes the API sessions of the vendor's cloud: one per integration config, from its JSON or its
 * parsed form. Every session sends through the named HttpClient "DormaKaba" that the lockset
 * integration's start registers.
 */
using System.Net.Http;
using System.Text.Json;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;

public sealed class DormaHttpClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public DormaHttpClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// The config's JSON as it is stored decrypted (baseUrl, clientId, clientSecret, ...).
    /// </summary>
    public DormaApiSession CreateSession(string configJson) =>
        CreateSession(JsonSerializer.Deserialize<DormaIntegrationConfig>(configJson)
            ?? throw new InvalidOperationException("The E-Plex configuration is empty."));

    public DormaApiSession CreateSession(DormaIntegrationConfig config)
    {
        if (string.IsNullOrWhiteSpace(config?.BaseUrl))
            throw new InvalidOperationException("The E-Plex configuration has no baseUrl.");
        return new DormaApiSession(_httpClientFactory.CreateClient("DormaKaba"), config);
    }
}
