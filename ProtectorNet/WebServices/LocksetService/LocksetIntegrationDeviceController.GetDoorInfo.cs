/*
 * Serves a GET for one lockset-integration door. It loads the door with its panel and its master
 * credential's user, then finds a current device link for that door. Both are merged into one
 * anonymous JSON object. An unknown or deleted door returns 404, while a door with no active link
 * still returns, with its device fields null.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
namespace ProtectorNet.WebServices.LocksetService;

public partial class LocksetIntegrationDeviceController : SydeRo
{
    [HttpGet("/api/LocksetIntegration/Doors/{doorId}")]
    public async Task<IActionResult> GetDoorInfo([FromRoute] int doorId, CancellationToken ct)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // The Include chain loads the panel and the credential's user in this same query, and a
        // door with DeletedOn set counts as absent.
        var doorInfo = await db.LocksetIntegrationDoors
            .Include(d => d.ParentPanel)
            .Include(d => d.MasterCredential)
            .ThenInclude(c => c.User)
            .Where(d => d.Id == doorId && d.DeletedOn == null)
            .FirstOrDefaultAsync(ct);
        if (doorInfo == null)
            return NotFound();

        // Only links to a "Door" with this id and no UnlinkedAt count, and with no ordering
        // FirstOrDefaultAsync takes any one of several matches.
        var device =
            await (from l in db.LocksetIntegrationDeviceLinks
                   where l.LocalEntityType == "Door" && l.LocalEntityId == doorId && l.UnlinkedAt == null
                   join d in db.LocksetIntegrationDevices on l.IntegrationDeviceId equals d.Id
                   select new { Device = d }).FirstOrDefaultAsync(ct);

        return Ok(new
        {
            id = doorInfo.Id,
            name = doorInfo.Name,
            partitionId = doorInfo.ParentPanel?.PartitionId,
            doorTimeZoneId = doorInfo.DoorTimeZoneId,
            holidayTimeZoneGroupId = doorInfo.HolidayTimeZoneGroupId,
            externalLocksetId = device?.Device.ExternalEntityId,
            integrationConfigId = device?.Device.IntegrationConfigId,
            parentExternalId = device?.Device.ParentExternalEntityId,
            parentName = doorInfo.ParentPanel?.Name,
            readerId = doorInfo.InsideReaderId,
            masterCredentialId = doorInfo.MasterCredentialId,
            masterUser = doorInfo.MasterCredential?.User == null
                ? null
                : new
                {
                    doorInfo.MasterCredential.User.Id,
                    doorInfo.MasterCredential.User.FirstName,
                    doorInfo.MasterCredential.User.LastName
                }
        });
    }
}
