/*
 * Handles an HTTP DELETE that soft-deletes one intercom and cascades the soft delete to its
 * integration and to apartments. The action resolves the caller's admin session and loads the
 * intercom only if it is live and passes the permission filter. It then marks the intercom
 * deleted, removes it from the recording server config, logs the activity and saves. A second pass
 * counts live intercoms still on the same integration, gathers apartments with no live intercom,
 * soft-deletes both and saves again.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Db;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.Intercom)]
public partial class IntercomService : SydeRo
{
    [HttpDelete("/api/Intercoms/{id}")]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteIntercom([FromRoute] int id)
    {
        var hcSession = await GetAdminSession();
        await using var db = await GetDb();
        // A missing, already soft-deleted or unpermitted intercom all come back as null here, so
        // each gets the same not-found response; Integration is included because its
        // RecordingServerId is read below.
        var intercom = await db.Intercoms
            .Include(e => e.Integration)
            .FilterSoftDeleted()
            .FilterActorByPermission(
                hcSession,
                e => e.Site.PartitionId,
                e => e.Id,
                Permissions.Delete_Intercoms)
            .FirstOrDefaultAsync(x => x.Id == id);

        if (intercom == null)
            return ReturnNotFoundError("id", id);

        // The session can be null, and every config call uses ?. for that reason; the database
        // soft delete still happens without a recording session.
        var recordingSession = GetRecordingSession(hcSession.TenantId, intercom.Integration.RecordingServerId);
        ServiceExtensionHelpers.DoSoftDelete(intercom);
        var configTransactionId = Guid.NewGuid();

        // Remove from mediaserver config
        recordingSession?.Config.Delete(configTransactionId, intercom);

        _adminActivityFactory.Create(db, intercom, ActivityType.Deleted);

        // This save must come before the count, because the count queries the database and would
        // otherwise still include this intercom: with two intercoms on an integration, deleting
        // one leaves a count of 1, and deleting the last gives 0.
        await db.SaveChangesAsync();

        var remainingIntercoms = await db.Intercoms
            .FilterSoftDeleted()
            .Where(e => e.IntercomIntegrationId == intercom.IntercomIntegrationId)
            .CountAsync();

        if (remainingIntercoms == 0)
        {
            ServiceExtensionHelpers.DoSoftDelete(intercom.Integration);
            // The same transaction id is reused, so both config removals are grouped under one id.
            recordingSession?.Config.Delete(configTransactionId, intercom.Integration);
        }

        // Only live apartments linked to this intercom are selected, and only when all of their
        // linked intercoms now have DeletedOn set.
        var orphanedApartments = await db.Apartments
            .FilterSoftDeleted()
            .Where(e => e.Intercoms.Any(a => a.Intercom.Id == intercom.Id))
            .Where(e => !e.Intercoms.Any(a => !a.Intercom.DeletedOn.HasValue))
            .ToListAsync();

        foreach (var apartment in orphanedApartments)
            ServiceExtensionHelpers.DoSoftDelete(apartment);

        await db.SaveChangesAsync();

        return Ok(new GenericDeleteResponse { Id = intercom.Id });
    }
}
