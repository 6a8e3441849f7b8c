/*
 * Vendor port that applies a config plan to devices and returns an outcome. It also pushes lock
 * setting changes straight to the vendor.
 */
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.Abstract.Configuration;

/// <summary>
/// Belirli bir üretici entegrasyonunun yapısal hedef değerlerini cihaza uyguladığı port.
/// Her vendor projesi (örn. SyleLio.Lockset.Dorma) bunu DI'a kaydeder.
/// </summary>
public interface ILocksetConfigApplyPort
{
    /// <summary>
    /// Resolvers index ports by this value, ignoring case, so it must be unique per provider.
    /// </summary>
    string Provider { get; }

    Task<ApplyResult> ApplyAsync(ConfigApplyPlan plan, CancellationToken ct);

    /// <summary>
    /// DB'ye dokunmadan vendor dışsal lockset ayarlarını doğrudan günceller (admin "Save" butonu).
    /// Vendor entegrasyonu yoksa veya response gerekmiyorsa no-op.
    /// </summary>
    Task UpdateLockSettingsAsync(string locksetExternalId, UpdateLockSettingsRequest request, string configJson, CancellationToken ct);
}
