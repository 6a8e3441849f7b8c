/*
 * Contract that turns one integration's raw event into zero or more canonical events. An event it
 * does not match yields an empty collection rather than null.
 */
namespace ProtectorNet.Lockset.Abstract.Events;

/// <summary>
/// Belirli bir sağlayıcıya ait olayları kanonik olaylara normalize eder.
/// Aynı <see cref="IntegrationKey"/> içinde ticari/kurumsal karşılıklarının çakışmaması için her sağlayıcı sadece 1 normalizatöre sahip olmalı.
/// </summary>
public interface ILocksetEventNormalizer
{
    IntegrationKey IntegrationKey { get; }

    /// <summary>
    /// Ham olayı dönüştürür. Eşleşmeyen olaylarda boş bir koleksiyon (empty collection) döndürmelidir.
    /// </summary>
    IReadOnlyCollection<CanonicalEvent> Normalize(RawIntegrationEvent rawEvent);
}
