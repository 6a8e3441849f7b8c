/*
 * Finds a user only through partitions the admin session is permitted to view, then adds a
 * Bluetooth card for them, records the activity and saves. After that it fires linking triggers
 * for each of the user's partitions and asks the mobile credential helper for the credential it
 * returns. Any exception thrown along the way becomes a bad-request response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Obsidian;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Health.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Linking;
using ProtectorNet.Linking.Triggers;
using Microsoft.FeatureManagement;
using static ProtectorNet.Db.Card;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.Http;
using ProtectorNet.CacheTools;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.WebAPI.Controllers.UsersService;

public partial class UsersController : SydeRo
{
    [HttpPost("/api/Users/{userId}/WavelynxBLECredentials")]
    public async Task<Microsoft.AspNetCore.Mvc.IActionResult> GenerateWavelynxBLECredential([FromRoute] int userId, [FromBody] AddWLBLECardRequest request)
    {
        try
        {
            if (!ValidateModelState(out Microsoft.AspNetCore.Mvc.ActionResult validationError))
                return validationError;

            using (var db = await GetDb()) 
            {
                var session = await GetAdminSession();
                var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();

                // Starts from the customer's non-deleted partitions and walks to their user links,
                // so a user can only be reached through a partition the session has user-view
                // permission on. The user's own partition links are loaded eagerly because the
                // trigger loop below iterates them.
                var usersQuery = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Users)
                    .Include(a => a.User)
                    .ThenInclude(a => a.Partitions)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted();

                var user = await usersQuery.Where(a => a.Id == userId).FirstOrDefaultAsync();
                // A user outside the session's permitted partitions gets the same not-found reply
                // as a user that does not exist.
                if(user == null)
                    return ReturnNotFoundError(nameof(userId), userId);

                // Any result other than success returns here, before the activity is recorded or
                // anything is saved.
                var result = await AddCardForUser(db, session, user, "", false, request.SiteCode, request.CardNumber, null, CredentialType.WLMobileCredential, false);
                if (result.ValidationResult != System.ComponentModel.DataAnnotations.ValidationResult.Success)
                {
                    return await ReturnValidationError(request, result.ValidationResult);
                }

                _adminActivityFactory.Create(db, user, ActivityType.ModifiedChild, result.Card);
                
                // Changes are saved before the triggers run, and each trigger receives
                // result.Card.Id.
                await db.SaveChangesAsync();

                // Fires once per partition link, so a user in three partitions triggers
                // CredentialAdd three times.
                foreach (var item in user.Partitions)
                {
                   await _linkingManager.TriggerDbUser(session.TenantId, session, db, user.CustomerId, item.PartitionId, user, UserDbTriggers.Updated, "CredentialAdd", result.Card.Id);
                }
 
                // A new device id is generated on every call and sent to the helper together with
                // the card.
                var deviceId = ProtectorNet.WebAPI.UserControllers.BLEService.BLEHelpers.GenerateBLEDeviceId();
                return Ok(await _mobileCredentialHelper.GenerateWLMobileCredential(db, user, result.Card, deviceId, "w-36"));
            }
        }
        catch (Exception e)
        {
            return BadRequest(e);
        }
    }
}
