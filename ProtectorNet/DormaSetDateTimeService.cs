/*
 * Sends each lock a set-date-time command and reports whether it succeeded, without ever throwing
 * to the caller. SyncAllLocksetsAsync calls SyncLocksetTimeAsync once per lock id, one after
 * another. Each call gets a session from DormaSessionManager by integration id, posts to the
 * lock's endpoint and logs the result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;

/// <summary>
/// Sincronización de fecha/hora con las cerraduras de la integración DormaKaba.
///
/// Si el configJson llega encriptado, se desencripta internamente antes de delegar en la sesión.
/// </summary>
public sealed class DormaSetDateTimeService
{
    private readonly DormaSessionManager _sessionManager;
    private readonly ILogger<DormaSetDateTimeService> _logger;
    private readonly LocksetConfigJsonCrypto _crypto;

    public DormaSetDateTimeService(
        DormaSessionManager sessionManager,
        ILogger<DormaSetDateTimeService> logger,
        LocksetConfigJsonCrypto crypto)
    {
        _sessionManager = sessionManager;
        _logger = logger;
        _crypto = crypto;
    }

    /// <summary>
    /// Returns true only when the post completes. Decryption, session and post errors, including
    /// any cancellation exception, are all logged and turned into false.
    /// </summary>
    public async Task<bool> SyncLocksetTimeAsync(
        int integrationConfigId,
        string externalLocksetId,
        string configJson,
        CancellationToken ct = default)
    {
        try
        {
            var localConfigJson = _crypto.IsEncrypted(configJson)
                ? _crypto.Decrypt(configJson)
                : configJson;

            var session = _sessionManager.GetOrCreate(integrationConfigId, localConfigJson);

            await session.PostAsync(
                DormaEndpoints.LockSetDateTime(externalLocksetId),
                new CommandEmptyRequest(),
                ct);

            _logger.LogDebug("Lockset time sync OK. LockId={LockId}", externalLocksetId);
            return true;
        }
        catch (Exception ex)
        {
            // Every failure type is logged under this same offline hint, with only the exception
            // message kept.
            _logger.LogWarning(
                "Lockset SetDateTime failed (offline?). LockId={LockId} Detail={Detail}",
                externalLocksetId, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Each lock is awaited before the next one starts, so a slow lock delays the rest. Failures
    /// are only counted and logged, and nothing is returned.
    /// </summary>
    public async Task SyncAllLocksetsAsync(
        int integrationConfigId,
        IReadOnlyList<string> externalLocksetIds,
        string configJson,
        CancellationToken ct = default)
    {
        // This line is outside any try block, so a null list throws here before any lock is
        // contacted.
        _logger.LogInformation("Lockset time sync starting. Count={Count}", externalLocksetIds.Count);

        var failed = 0;
        foreach (var lockId in externalLocksetIds)
        {
            // Cancellation ends the loop without throwing, and the completion log still runs.
            // Total always reports the full list size, so with 10 ids, a cancel after 4 and 1
            // failure, it logs Total=10 Failed=1.
            if (ct.IsCancellationRequested) break;
            // The raw configJson is passed on, so every call checks it again and decrypts it
            // again.
            var ok = await SyncLocksetTimeAsync(integrationConfigId, lockId, configJson, ct);
            if (!ok) failed++;
        }

        _logger.LogInformation(
            "Lockset time sync completed. Total={Total} Failed={Failed}",
            externalLocksetIds.Count, failed);
    }
}
