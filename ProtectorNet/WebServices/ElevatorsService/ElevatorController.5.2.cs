/*
 * Returns one page of elevator floors for an HTTP GET. A single query walks from sites to panels,
 * keeps only elevator panels, then goes to their elevators and then to the floors.
 * FilterSoftDeleted is applied at every level, and elevators are also filtered against the admin
 * session's permissions. Each floor is then projected into a flat row carrying its elevator's and
 * panel's identifiers. The optional partition and panel filters are added after that, and the rows
 * are paged in elevator-name, then floor-number order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Db;
using ProtectorNet.Db.SQL;
using ProtectorNet.LicensingLib.Models;
using ProtectorNet.Lockset.Schlage;
using ProtectorNet.Lockset.Schlage.Common.Commands;
using ProtectorNet.Lockset.Schlage.Common.Commands.EMobit.GenericMobit;
using ProtectorNet.Lockset.Schlage.Common.Messages;
using ProtectorNet.Lockset.Schlage.Common.Messages.EMobit.GenericMobit;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.NCE;
using ProtectorNet.NCE.MessageFormatter.ElevatorRelayRequest;
using ProtectorNet.NCE.MessageFormatter.HardwarePanelShow;
using ProtectorNet.NCE.MessageHandlers;
using ProtectorNet.NCE.MessageInterface;
using ProtectorNet.STID.Server;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.ManagementDatagrams;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.WebAPI.Common.DTOs.Devices.SoftwareUserDTOs;
using ProtectorNet.ControllerHelper;
using ProtectorNet.Controllers.Common.Gen1.Elevator;
using ProtectorNet.Controllers.Common.Gen1.ElevatorLink;
using ProtectorNet.Controllers.Common.Gen1.Floor;
using ProtectorNet.Controllers.Common.Gen1.FloorControl;
using ProtectorNet.Controllers.Common.Gen1.FloorLink;

namespace ProtectorNet.WebServices.ElevatorsService
{
    public partial class ElevatorController : SydeRo
    {
        

       

        #region Controller

        /// <summary>
        /// Filter floors
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="panelId">If specified, return floors only for the given panel</param>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("/api/HardwarePanelService/Elevator/Floor/Query")]
        [SwaggerResponse(HttpStatusCode.OK, "Model.GenericPagedResponse<Floor>", ContentTypes = new[] { "application/json" })]
        public async Task<ActionResult<WebAPI.Common.DTOs.GenericPagedResponse<Floor>>> QueryFloors([FromQuery]
            QueryFloors request, Permissions? permission = null, int? panelId = null)
        {
            var db = await GetDb();
            // The session is fetched before the query is built because FilterDevicesByPermission
            // needs it to decide which elevators the caller may view.
            var session = await GetAdminSession();
            // Permission filtering happens at the elevator level, so a floor shows up only when
            // its parent elevator passes. ParentPanelId and PartitionId are copied into each
            // projected row so that the later filters can work on the row alone.
            var query = db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission(session, Permissions.View, permission)
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter)
                .Select(a => new QueryFloorsData
                {
                    Id = a.Id,
                    Name = a.Name,
                    ElevatorId = a.Parent.Id,
                    ElevatorName = a.Parent.Name,
                    Disabled = a.Disabled,
                    ExpanderIndex = a.ExpanderIndex,
                    FloorNumber = a.FloorNumber,
                    FloorTimeZoneId = a.FloorTimeZoneId,
                    HolidayTimeZoneGroupId = a.HolidayTimeZoneGroupId,
                    RelayIndex = a.RelayIndex,
                    ParentPanelId = a.Parent.ParentPanelId,
                    PartitionId = a.Parent.ParentPanel.PartitionId,
                    ParentName = a.Parent.Name
                });
            // A null PartitionId adds no partition restriction.
            if (request.PartitionId != null)
            {
                // The comparison uses the partition of the elevator's parent panel, taken from the
                // projection, and not a value stored on the floor.
                query = query.Where(e => e.PartitionId == request.PartitionId);
            }

            // Without panelId, floors from every elevator panel the caller can see are returned.
            if (panelId != null)
            {
                query = query.Where(a => a.ParentPanelId == panelId);
            }

            // Sorting by ParentName, which is the elevator name, and then by FloorNumber keeps
            // each elevator's floors together. For example, elevator A floors 1 and 2 come before
            // elevator B floor 1.
            return new OkObjectResult(await this.DefaultPagedResponse<QueryFloorsData, Floor>(query, request,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryFloorsData.ParentName)),
                new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryFloorsData.FloorNumber))));
        }



       

        #endregion


}
}
