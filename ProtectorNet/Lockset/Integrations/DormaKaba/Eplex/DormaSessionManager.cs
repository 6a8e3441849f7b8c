/*
 * Keeps one API session per integration config id and reuses it until the config text changes.
 * GetOrCreate hashes the config JSON and returns the cached session only when the stored hash
 * matches. Otherwise it builds a new session through the HTTP client and overwrites the entry.
 * Invalidate and InvalidateAll drop entries, so the next GetOrCreate for that id rebuilds the
 * session.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

/// <summary>
/// Dorma API oturum nesnelerini integrationConfigId + configHash bazında cache'ler.
/// Aynı tenant'a ait birden fazla integration config varsa (farklı client cert'ler)
/// her biri kendi session'ını alır.
/// </summary>
public sealed class DormaSessionManager
{
    /// <summary>
    /// Keyed by integration config id alone, so one id holds at most one session; the hash stored
    /// in each entry decides whether that session is still current.
    /// </summary>
    private readonly ConcurrentDictionary<int, CachedSession> _cache = new();
    private readonly DormaHttpClient _httpClient;
    private readonly ILogger<DormaSessionManager> _logger;

    public DormaSessionManager(DormaHttpClient httpClient, ILogger<DormaSessionManager> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public DormaApiSession GetOrCreate(int integrationConfigId, string configJson)
    {
        var configHash = ComputeHash(configJson);

        // A changed config under the same id fails the hash comparison and falls through,
        // replacing the old entry rather than adding a second one.
        if (_cache.TryGetValue(integrationConfigId, out var cached) && cached.ConfigHash == configHash)
            return cached.Session;

        var session = _httpClient.CreateSession(configJson);
        _cache[integrationConfigId] = new CachedSession(session, configHash, DateTimeOffset.UtcNow);
        _logger.LogDebug("Dorma session created/updated. ConfigId={ConfigId}", integrationConfigId);
        return session;
    }

    public bool Invalidate(int integrationConfigId)
    {
        var removed = _cache.TryRemove(integrationConfigId, out _);
        if (removed) _logger.LogInformation("Dorma session invalidated. ConfigId={ConfigId}", integrationConfigId);
        return removed;
    }

    public void InvalidateAll()
    {
        _cache.Clear();
        _logger.LogInformation("All Dorma sessions have been cleared.");
    }

    public int CachedCount => _cache.Count;

    private static string ComputeHash(string input)
    {
        var bytes = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(input));
        // Keeps the first 16 hex characters of the SHA-256 digest, which is 64 bits; the result is
        // only compared for equality in GetOrCreate.
        return Convert.ToHexString(bytes)[..16]; // 16 hex char yeterli — collision riski çok düşük
    }

    private sealed record CachedSession(DormaApiSession Session, string ConfigHash, DateTimeOffset CreatedAt);
}
