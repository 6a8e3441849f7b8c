/*
 * Handles a mobile request to edit a visitor pass, and provides two private lookups that find a
 * reader or an elevator the card's user may operate. The update endpoint checks only the
 * properties that are present: use count, start date and expiry date. It then passes the request
 * to _mobileCredentialHelper.UpdateVisitorAccess. For master users, the lookups search the panels
 * in the user's partitions. For other users, they search through the user's enabled, non-deleted
 * access privilege groups. Each method opens its own database context from GetDb and disposes it
 * when it returns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers;
using ProtectorNet.WebServices;
using System;
using System.Globalization;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    public partial class UserDoorsService : UserServiceBase
    {
        [HttpPut("/api/Mobile/{id}/visitorpass")]
        public async Task<ActionResult> UpdateVisitorPass([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            // The context is disposed when the method returns, so the helper call must finish
            // before then.
            using var db = await GetDb();
            var session = await GetAdminSession();
            var card = await GetUserCard(db);
            // A caller with no card gets 401 before any pass lookup.
            if (card == null) return Unauthorized();
            // Only passes whose ExpiresOn has not passed are found, so an expired pass gives the
            // same not-found result as an unknown id. MobileCredential is loaded because its
            // VisitorPassMaxDuration is read below.
            var visitorPass = await db.VisitorAccessLink.Include(e => e.MobileCredential)
                .FirstOrDefaultAsync(e => e.Id == id && e.ExpiresOn >= DateTime.UtcNow);
            if (visitorPass == null) return ReturnNotFoundError(nameof(id), id);
            // Property names are matched case-insensitively through ToLower. If the property is
            // present with a null value, numOfUses is null, TryParse fails and a validation error
            // is returned. Zero is accepted and negatives are rejected.
            if (request.Properties.Where(e=>e.Name.ToLower() == "numofuses").Any())
            {
                var numOfUses = request.Properties.Where(e => e.Name.ToLower() == "numofuses" && e.Value != null)
                    .Select(e => e.Value).FirstOrDefault()?.ToString();
                if (!int.TryParse(numOfUses, out var parsedUses) || parsedUses < 0)
                    return await ReturnValidationError(request,
                        new ValidationResult("Number Of Uses can not be less than 0"));
            }

            if (request.Properties.Where(e=>e.Name.ToLower() == "startedon").Any())
            {
                // The date is parsed with the current culture and converted to UTC, so it compares
                // directly with DateTime.UtcNow and the stored dates.
                if (!DateTime.TryParse(request.Properties.Where(e => e.Name.ToLower() == "startedon"&& e.Value != null)
                    .Select(e => e.Value).FirstOrDefault()?.ToString(), null, DateTimeStyles.AdjustToUniversal, out DateTime startedDate))
                    return await ReturnValidationError(request,
                        new ValidationResult("Invalid start date."));

                // The new start must fall between now and the pass's current expiry.
                if (startedDate < DateTime.UtcNow ||
                    startedDate > visitorPass.ExpiresOn)
                    return await ReturnValidationError(request,
                        new ValidationResult("Invalid start date. Past dates are not allowed."));

                // Days counts whole days and drops any remainder. For example, a start 10 days and
                // 20 hours before expiry gives 10, which passes a maximum of 10. When
                // VisitorPassMaxDuration is null, the duration check is skipped.
                var timeDiff = visitorPass.ExpiresOn - startedDate;
                float daysFromStarted = timeDiff.Value.Days;
                if (daysFromStarted > visitorPass.MobileCredential.VisitorPassMaxDuration &&visitorPass.MobileCredential.VisitorPassMaxDuration != null) return await ReturnValidationError(request, new ValidationResult("Visitor Pass can not exceed maximum allowed duration"));

            }
            
            if (request.Properties.Where(e=>e.Name.ToLower() == "expireson").Any())
            {
                if (!DateTime.TryParse(request.Properties.Where(e => e.Name.ToLower() == "expireson" && e.Value != null)
                    .Select(e => e.Value).FirstOrDefault()?.ToString(), null, DateTimeStyles.AdjustToUniversal, out DateTime expiresOn))
                    return await ReturnValidationError(request,
                        new ValidationResult("Invalid expiration date."));
                // Expiry is checked against the stored StartedOn, not against any startedon sent
                // in the same request.
                if (expiresOn < DateTime.UtcNow ||
                    expiresOn < visitorPass.StartedOn)
                    return await ReturnValidationError(request,
                        new ValidationResult("Invalid expiration date. Past dates are not allowed."));
                
                // The duration is measured from the stored start to the new expiry, truncated to
                // whole days as above.
                var timeDiff = expiresOn - visitorPass.StartedOn;
                float daysFromExpires = timeDiff.Value.Days;

                if (daysFromExpires > visitorPass.MobileCredential.VisitorPassMaxDuration && visitorPass.MobileCredential.VisitorPassMaxDuration != null) return await ReturnValidationError(request, new ValidationResult("Visitor Pass can not exceed maximum allowed duration"));

            }

            // The helper receives the original request and applies the properties validated above.
            // Its result is returned as the 200 body.
            var visitorAccessLink =
                await _mobileCredentialHelper.UpdateVisitorAccess(db, session, Request, card.User, visitorPass, request);
            return Ok(visitorAccessLink);
        }

        /// <summary>
        /// Returns null when the reader is missing, soft-deleted or outside the user's reach. The
        /// master branch reads card.User.Partitions, so the card must arrive with its user and
        /// partitions loaded.
        /// </summary>
        private async Task<Reader> FindReaderByUserPermission(Card card, int readerId)
        {
            using var db = await GetDb();
            if (card.User.IsMaster)
            {
                // Master users may reach any reader on a non-deleted panel in their partitions,
                // regardless of group membership.
                var partIds = card.User.Partitions.Select(e => e.PartitionId).ToArray();
                return await db.Panels
                    .FilterSoftDeleted()
                    .Where(e => partIds.Contains(e.PartitionId))
                    .SelectMany(e => e.Readers)
                    .Include(e => e.ParentPanel)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == readerId);
            }
            // Other users reach only the readers assigned to their enabled groups. The parent
            // panel must also not be soft-deleted.
            return await db.Users.Where(e => e.Id == card.UserId)
                .SelectMany(e => e.AccessPrivillegeGroups)
                .Select(e => e.AccessPrivilegeGroup)
                .Where(e => !e.Disabled)
                .FilterSoftDeleted()
                .SelectMany(e => e.ReadersAssigned)
                .Include(e => e.Reader)
                .ThenInclude(e => e.ParentPanel)
                .Select(e => e.Reader)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == readerId && e.ParentPanel.DeletedOn == null);
        }

        /// <summary>
        /// readerId is matched against each elevator's ReaderId, not the elevator's own Id.
        /// </summary>
        private async Task<Elevator> FindElevatorByUserPermission(Card card, int readerId)
        {
            using var db = await GetDb();
            if (card.User.IsMaster)
            {
                var partIds = card.User.Partitions.Select(e => e.PartitionId).ToArray();
                return await db.Panels
                    .OfType<ElevatorPanel>()
                    .FilterSoftDeleted()
                    .Where(e => partIds.Contains(e.PartitionId))
                    .SelectMany(e => e.Elevators)
                    .Include(e => e.ParentPanel)
                    .Include(e => e.Reader)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.ReaderId == readerId);
            }
            // Goes from the floors assigned to enabled groups, through each floor's ParentlId, to
            // the matching elevator. It then keeps the elevator whose reader matches the id and
            // whose reader and reader's panel are not soft-deleted.
            return await db.Users.Where(e => e.Id == card.UserId)
                .SelectMany(e => e.AccessPrivillegeGroups)
                .Select(e => e.AccessPrivilegeGroup)
                .Where(e => !e.Disabled)
                .FilterSoftDeleted()
                .SelectMany(e => e.FloorsAssigned)
                .Select(e => e.Floor)
                .Join(db.Elevators, e => e.ParentlId, e => e.Id, (a, e) => e)
                .Include(e => e.Reader)
                .Include(e => e.ParentPanel)
                .Where(e => e.Reader.DeletedOn == null && e.ReaderId == readerId && e.Reader.ParentPanel.DeletedOn == null)
                .FirstOrDefaultAsync();
        }

    }
}
