/*
 * One signed-in conversation with the vendor's cloud REST API: paths are relative to the config's
 * baseUrl, bodies go out and come back as JSON, and every request carries the config's client id
 * and secret as HTTP Basic credentials. An answer that is not a success throws a DormaApiException
 * with the status code and the vendor's text in its message (callers look for "404" there).
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;

public sealed class DormaApiSession
{
    /// <summary>
    /// Case-insensitive matching lets camelCase replies fill the PascalCase DTO properties.
    /// JsonContent serializes request bodies with default options, so outgoing names keep their C#
    /// casing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _http;
    private readonly Uri _baseUri;
    private readonly AuthenticationHeaderValue _authorization;

    public DormaApiSession(HttpClient http, DormaIntegrationConfig config)
    {
        _http = http;
        _baseUri = new Uri(config.BaseUrl.EndsWith('/') ? config.BaseUrl : config.BaseUrl + "/");
        // Built once and attached to each request in SendAsync, so the HttpClient from the factory
        // carries no credentials of its own.
        _authorization = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"{config.ClientId}:{config.ClientSecret}")));
    }

    public async Task<T> GetAsync<T>(string path, CancellationToken ct = default) =>
        await ReadAsync<T>(await SendAsync(HttpMethod.Get, path, null, ct), ct);

    public async Task<T> PostAsync<T>(string path, object body, CancellationToken ct = default) =>
        await ReadAsync<T>(await SendAsync(HttpMethod.Post, path, JsonContent(body), ct), ct);

    public async Task PostAsync(string path, object body, CancellationToken ct = default) =>
        (await SendAsync(HttpMethod.Post, path, JsonContent(body), ct)).Dispose();

    public async Task PutAsync(string path, CancellationToken ct = default) =>
        (await SendAsync(HttpMethod.Put, path, null, ct)).Dispose();

    public async Task DeleteAsync(string path, CancellationToken ct = default) =>
        (await SendAsync(HttpMethod.Delete, path, null, ct)).Dispose();

    public async Task<T> PostMultipartAsync<T>(string path, MultipartFormDataContent content, CancellationToken ct = default) =>
        await ReadAsync<T>(await SendAsync(HttpMethod.Post, path, content, ct), ct);

    /// <summary>
    /// A null body goes out as "{}" rather than "null".
    /// </summary>
    private static HttpContent JsonContent(object body) =>
        new StringContent(JsonSerializer.Serialize(body ?? new { }), Encoding.UTF8, "application/json");

    /// <summary>
    /// On success the caller owns the response: ReadAsync or the Dispose in the public methods
    /// releases it. On failure the body text is read before Dispose, and status code and reason
    /// phrase are then taken from the disposed response, since they are not part of its content.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content, CancellationToken ct)
    {
        // Disposing the request also disposes the content passed in, multipart included, so
        // callers must not reuse it after the call.
        using var request = new HttpRequestMessage(method, new Uri(_baseUri, path)) { Content = content };
        request.Headers.Authorization = _authorization;
        var response = await _http.SendAsync(request, ct);
        if (response.IsSuccessStatusCode)
            return response;
        var text = await response.Content.ReadAsStringAsync(ct);
        response.Dispose();
        throw new DormaApiException(
            $"E-Plex {method} {path} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}",
            response.StatusCode, string.IsNullOrWhiteSpace(text) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : text);
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        using (response)
        {
            var text = await response.Content.ReadAsStringAsync(ct);
            // An empty or whitespace body yields default(T), null for reference types, instead of
            // a JSON error. A 204 reply is an example.
            return string.IsNullOrWhiteSpace(text) ? default : JsonSerializer.Deserialize<T>(text, JsonOptions);
        }
    }
}
