/*
 * The delete endpoint loads the group and reader under permission checks, records the activity,
 * marks the assignment for removal and notifies two lock integrations, then persists everything
 * with one SaveChangesAsync. (The query of a user's groups that stood beside it is in
 * AccessPrivilegeGroupsController.9.ByUser.cs.)
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.NCE.Expressions;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {

        #region DeleteReaderAssignment
        /// <summary>
        /// Delete access group Reader Assignment
        /// </summary>
        [HttpDelete("/api/AccessPrivilegeGroups/{id}/Readers/{readerId}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_Access_Privilege_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> DeleteReaderAssignment([FromRoute] int id,
                                                [FromRoute] int readerId)
        {
            using (var db = await GetDb().ConfigureAwait(false))
            {
                var session = await GetAdminSession().ConfigureAwait(false);

                // The group is loaded tracked because its assignment is removed through this same
                // context. Both the Write and Read flags are required.
                var accessGroup = await db.AccessPrivilegeGroups.FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups)
                    .Include(a => a.ReadersAssigned).ThenInclude(a => a.Reader)
                    .FirstOrDefaultAsync(a => a.Id == id).ConfigureAwait(false);

                if (accessGroup == null)
                {
                    return ReturnNotFoundError(nameof(id), id);
                }

                // The reader must belong to a non-deleted site, panel and reader chain on one of
                // the four listed panel types. It must pass the reader permission filter and sit
                // in the same partition as the group, or the call returns 404.
                var reader = await db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels).FilterSoftDeleted()
                .Where(a =>
                    a is DoorPanel || a is SchlageGateway || a is AssaDSR || a is LocksetIntegrationGateway
                    )
                .SelectMany(a => a.Readers).FilterSoftDeleted()
                .FilterDoorReaderByPermission(
                    session,
                    Permissions.View_Doors,
                    Permissions.Edit_Access_Privilege_Groups)
                .FirstOrDefaultAsync(a => a.Id == readerId && a.ParentPanel.PartitionId == accessGroup.PartitionId)
                .ConfigureAwait(false);

                if (reader == null)
                {
                    return ReturnNotFoundError(nameof(readerId), readerId);
                }

                // The search runs in memory over the readers loaded by the Include above.
                var assignment = accessGroup.ReadersAssigned
                    .Where(a => a.Reader.Id == readerId)
                    .FirstOrDefault();

                // An existing group and reader with no assignment returns 200 with zero affected
                // rows, so repeating the call does no harm.
                if (assignment == null)
                {
                    return new OkObjectResult(new GenericUpdateResponse(id, 0));
                }

                //Register Admin Activity
                _adminActivityFactory.Create<AccessPrivilegeGroup, Reader>(
                    db,
                    accessGroup,
                    CommonActors.ActivityType.RemovedChildFromTarget,
                    assignment.Reader
                );

                // The row is only marked deleted here and is written by SaveChangesAsync below.
                db.APGReaderAssignments.Remove(assignment);

                //ENGAGE
                await _engageLink.DeleteEngageLockAPG(session.TenantId, id, reader).ConfigureAwait(false);
                // Both integration calls run before SaveChangesAsync, so if either throws, the
                // removal is not saved.
                await _dsrAccessPointLink.DeleteAccessPointFromAPG(session.TenantId, id, reader).ConfigureAwait(false);

                // affected counts every row written by this save, not just the assignment.
                int affected = await db.SaveChangesAsync();

                return new OkObjectResult(new GenericUpdateResponse(id, affected));
            }
        }
        #endregion
    }
}
