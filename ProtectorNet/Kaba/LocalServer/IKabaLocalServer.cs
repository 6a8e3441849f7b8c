/*
 * Keeps the lock vendor's devices in the local database: a site's access device becomes an Evo door.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Kaba.LocalServer;

public interface IKabaLocalServer
{
    Task<EvoSaffireLockset> AddKabaDeviceAsDoor(Guid tenantId, string deviceId, string name, string description, int partitionId, int siteId);
}
