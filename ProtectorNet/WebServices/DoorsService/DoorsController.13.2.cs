/*
 * Builds a paged list of readers drawn from door panels and from elevators, limited by the
 * caller's permissions. The reader source from the query argument or the request picks which of
 * the two queries are built; the PRS flag also narrows each built query to specific panel models.
 * The built queries are merged with a set union, then narrowed by panel, partition and the
 * request's optional filter. The result is projected to ReaderPanelTypeWrapper and paged, sorted
 * by Name ascending unless the request says otherwise.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.NCE.Expressions;
using static ProtectorNet.Db.PermissionQueryableHelpers;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.DoorsService
{
    /// <summary>
    /// Manage doors and readers
    /// </summary>
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Returns 200 OK with one page of readers; if no source matches, the page is empty rather
        /// than an error.
        /// </summary>
        public async Task<ActionResult<IPagedResultSet<ReaderPanelTypeWrapper>>> Query(int? panelId,
            Permissions? permission,
            QueryReaders request,
            QueryReaders.ReaderSourceTypes? readerSource)
        {
            // The returned context supplies both the Readers and the Elevators sets used below.
            var readers = await GetDb();

            // The admin session drives every permission filter applied to both the door and
            // elevator queries.
            var session = await GetAdminSession();

            // The query argument wins; the request's ReaderSource is used only when the argument
            // is null.
            readerSource ??= request.ReaderSource;

            /*
             * Get door readers.
             */
            IQueryable<Reader> doorReaders = null;

            // A null source means no restriction, so door readers are included; the PRS flag alone
            // also pulls them in.
            if (readerSource == null || readerSource.Value.HasFlag(QueryReaders.ReaderSourceTypes.Doors) || readerSource.Value.HasFlag(QueryReaders.ReaderSourceTypes.PRS))
            {
                // Keeps only readers that are not soft-deleted, pass the Doors permission check
                // (plus the optional requested permission), and sit on a DoorPanel whose panel has
                // not been deleted.
                doorReaders = readers.Readers
                    .Include(e => e.ReaderAction)
                    .Include(e => e.ReaderTSAction0)
                    .Include(e => e.ReaderTSAction1)
                    .Include(e => e.ReaderTSAction2)
                    .Include(e => e.ReaderTSAction3)
                    .Include(e => e.ReaderTSAction4)
                    .FilterSoftDeleted()
                    .FilterDoorReaderByPermission(session, Permissions.Doors, permission)
                    .Where(e => e.ParentPanel is DoorPanel && e.ParentPanel.DeletedOn == null);

                // With the PRS flag set, door readers are cut to the two PRS door-master models
                // even if the Doors flag is also set; for example, Doors|PRS still returns only
                // PRS door readers.
                if (readerSource != null && readerSource.Value.HasFlag(QueryReaders.ReaderSourceTypes.PRS))
                    doorReaders = doorReaders.Where(e => e.ParentPanel.PanelModel == "PRS-Door-Master" || e.ParentPanel.PanelModel == "PRS-Door-Master-OSDP");
            }

            /*
             * Get elevator readers.
             */
            IQueryable<Reader> elevatorReaders = null;

            // Same rule as for doors: null or the Elevators or PRS flag builds the elevator query.
            if (readerSource == null || readerSource.Value.HasFlag(QueryReaders.ReaderSourceTypes.Elevators) || readerSource.Value.HasFlag(QueryReaders.ReaderSourceTypes.PRS))
            {
                // Starts from elevators, not readers, so the elevator permission check applies;
                // elevators without a ReaderId are dropped before projecting to Reader so no null
                // readers reach the union.
                elevatorReaders = readers.Elevators
                    .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderAction)
                    .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction0)
                    .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction1)
                    .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction2)
                    .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction3)
                    .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction4)
                    .FilterSoftDeleted()
                    .Where(e => e.ReaderId.HasValue && e.ParentPanel.DeletedOn == null)
                    .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Elevators, permission)
                    .Select(e => e.Reader);

                // With PRS set, elevator readers are limited to the single PRS elevator-master
                // model.
                if (readerSource != null && readerSource.Value.HasFlag(QueryReaders.ReaderSourceTypes.PRS))
                    elevatorReaders = elevatorReaders.Where(e => e.ParentPanel.PanelModel == "PRS-Elevator-Master");
            }

            /* 
             * Combine, filter and project to a wrapper class.
             */


            IQueryable<Reader> allQuery = null;

            // Union removes duplicates, so a reader found by both queries appears once; when a
            // flag set builds neither query, an always-false query keeps the later filtering and
            // paging valid and yields an empty page.
            if (doorReaders != null && elevatorReaders == null)
                allQuery = doorReaders;
            else if (elevatorReaders != null && doorReaders == null)
                allQuery = elevatorReaders;
            else if (doorReaders != null && elevatorReaders != null)
                allQuery = doorReaders.Union(elevatorReaders);
            else
                allQuery = readers.Readers.Where(e => false);

            // Matches on the reader's own parent panel id, applied after the union so it covers
            // both sources.
            if (panelId != null)
                allQuery = allQuery.Where(e => e.ParentPanelId == panelId);

            // The partition is taken from the reader's parent panel, not from the reader itself.
            if (request.PartitionId != null)
                allQuery = allQuery.Where(e => e.ParentPanel.PartitionId == request.PartitionId);

            // The optional filter runs on Reader before projection, so its expression must use
            // Reader members; PanelTypeId is filled from the parent panel's PanelModel.
            var query = allQuery
                .OptionalFilter(request.Filter)
                .Select(a => new ReaderPanelTypeWrapper
                {
                    PanelTypeId = a.ParentPanel.PanelModel,
                    Id = a.Id,
                    BackToBackFilterEnabled = a.BackToBackFilterEnabled,
                    BackToBackInterferenceInterval = a.BackToBackInterferenceInterval,
                    BlockKeypadAfter5Attempts = a.BlockKeypadAfter5Attempts,
                    DeletedOn = a.DeletedOn,
                    Description = a.Description,
                    IndexOnPanel = a.IndexOnPanel,
                    Name = a.Name,
                    ReaderActionId = a.ReaderActionId,
                    ReaderAction = a.ReaderAction,
                    ParentPanelId = a.ParentPanelId,
                    ReaderActionValidUserOnly = a.ReaderActionValidUserOnly,
                    KeypadEnabled = a.KeypadEnabled,
                    KeyPadInterval = a.KeyPadInterval,
                    ReaderInputInterval = a.ReaderInputInterval,
                    ReaderTSAction0 = a.ReaderTSAction0,
                    ReaderTSAction0Id = a.ReaderTSAction0Id,
                    ReaderTSAction1 = a.ReaderTSAction1,
                    ReaderTSAction1Id = a.ReaderTSAction1Id,
                    ReaderTSAction2 = a.ReaderTSAction2,
                    ReaderTSAction2Id = a.ReaderTSAction2Id,
                    ReaderTSAction3 = a.ReaderTSAction3,
                    ReaderTSAction3Id = a.ReaderTSAction3Id,
                    ReaderTSAction4 = a.ReaderTSAction4,
                    ReaderTSAction4Id = a.ReaderTSAction4Id,
                    SameCardFilterInterval = a.SameCardFilterInterval,
                    SpecialActionCode0Val = a.SpecialActionCode0Val,
                    SpecialActionCode1Val = a.SpecialActionCode1Val,
                    SpecialActionCode2Val = a.SpecialActionCode2Val,
                    SpecialActionCode3Val = a.SpecialActionCode3Val,
                    SpecialActionCode4Val = a.SpecialActionCode4Val,
                    TripleSwipeEnabled = a.TripleSwipeEnabled,
                    UserActionDisable = a.UserActionDisable,
                    BitField = a.BitField,
                    CustomerId = a.CustomerId

                });

            // Name ascending is only the fallback ordering, passed with the request's paging
            // settings.
            var results = await DefaultPagedResponse(query, request, new[] { new OrderByDefinition(OrderByDirection.Asc, "Name") });
            // Wraps the paged results in a 200 OK response.
            return (ActionResult<IPagedResultSet<ReaderPanelTypeWrapper>>)new OkObjectResult(results);
        }
    }
}
