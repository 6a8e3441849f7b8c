/*
 * Contract that asks whether a lockset is online through an integration's live session. It takes
 * the integration key, the config id, its connection JSON and the lockset's external id.
 */
namespace ProtectorNet.Lockset.Abstract;

/// <summary>
/// Entegrasyon koordinasyonu için entegrasyon çalışma zamanı (worker) düzeyindeki port.
/// Somut bir çalışma zamanının ne olduğunu bilmez; yalnızca canlı oturum bulunup bulunmadığını (aktif olup olmadığını) sorgular.
/// Somut tamamlayıcılar (ör. Dorma: oturum yöneticisi ile canlı oturum) sağlayıcı bütünleştirme (assembly) katmanlarında kaydedilir.
/// </summary>
public interface IIntegrationSessionFactory
{
    Task<bool> IsLockOnlineAsync(IntegrationKey integrationKey, int integrationConfigId, string configJson, string locksetExternalId, CancellationToken ct);
}
