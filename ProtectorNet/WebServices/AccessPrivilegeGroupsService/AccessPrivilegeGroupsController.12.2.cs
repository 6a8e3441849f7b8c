/*
 * Lists, page by page, the readers that could still be added to one access privilege group. The
 * group is loaded with its reader assignments and filtered by the admin session's permissions and
 * soft deletion; a missing group gives a not-found error. Readers under door panels or Schlage
 * gateways are then filtered the same way and kept only if they share the group's partition,
 * belong to a door and are not already assigned. Each one is shown as a ReaderAssignmentInfo.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService;

[Route("[controller]")]
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class AccessPrivilegeGroupsController : SydeRo
{
    [Route("{id}/members")]
    [HttpGet]
    public async Task<ActionResult<GenericPagedResponse<ReaderAssignmentInfo>>> GetDoorMembers(int id, [FromQuery] GenericPagedRequest<ReaderAssignmentInfo> request, CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var accessGroup = await db.AccessPrivilegeGroups
            .Include(e => e.ReadersAssigned)
            .ThenInclude(e => e.Reader)
            .Include(e => e.ReadersAssigned).ThenInclude(e => e.UserTimeZone)
            .FilterActorByPermission(session)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == id, ct);

        if (accessGroup is null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // Denied assignments are left out of this list, so those readers show up again as
        // candidates. For example, with reader 5 granted and reader 7 denied, only reader 7 can
        // appear.
        var assigned = accessGroup.ReadersAssigned.Where(e => e.AccessState != APGAccessState.Denied).Select(e => e.ReaderId).ToList();

        var readers = db.Panels.FilterSoftDeleted()
            .Where(e => e is DoorPanel || e is SchlageGateway)
            .SelectMany(e => e.Readers)
            .FilterDoorReaderByPermission(session)
            .FilterSoftDeleted();

        // The door filter guarantees an inside or outside door, so the null and 0 fallbacks below
        // never reach the results. The inside door wins when both exist.
        var filtered = readers
            .Where(e =>
                e.ParentPanel.PartitionId == accessGroup.PartitionId //Lectores dentro de la particion
                &&
                (e.InsideDoor != null || e.OutsideDoor != null) //Que estén enparejados o tengan puertas sueltas
                &&
                !assigned.Contains(e.Id)) //Que no estén en la lista de asignados
            .Select(e => new ReaderAssignmentInfo()
            {
                Id = e.Id,
                Name = e.Name,
                ParentName = e.InsideDoor != null ? e.InsideDoor.Name : e.OutsideDoor != null ? e.OutsideDoor.Name : null,
                ParentPanelId = e.ParentPanelId,
                DoorId = e.InsideDoor != null ? e.InsideDoor.Id : e.OutsideDoor != null ? e.OutsideDoor.Id : 0,
            });

        // Without an order in the request, results are sorted by reader name.
        return Ok(await DefaultPagedResponse(filtered, request, ct,
              new[] { new OrderByDefinition(OrderByColumn: nameof(ReaderAssignmentInfo.Name)) }));
    }
}
