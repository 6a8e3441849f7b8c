/*
 * Works out the time zone mode a lockset door's schedule gives it now, in its site's time.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.IntegrationWorker.Status;

public interface IDoorScheduleResolver
{
    Task<DoorTimeZoneMode?> ResolveCurrentScheduleAsync(MainDatabaseContext db, LocksetIntegrationDoor door, CancellationToken ct);
}
