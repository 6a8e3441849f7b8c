/*
 * Three mobile endpoints share one pattern: open a database context, resolve the signed-in user's
 * card, and return Unauthorized when there is none. The elevator listing gives master users every
 * elevator in their partitions. Other users get only the elevators reached through floors
 * assigned to their enabled access privilege groups, and the permitted floors are attached to each
 * elevator in memory. The visitor-pass listing splits one user's passes for a reader into active
 * or inactive and pages them. The pulse endpoint checks that remote unlock is allowed, finds the
 * elevator, sends the card over the panel link and then records both last-access timestamps.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Controllers.MobileCredentialService;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    public partial class UserDoorsService : UserServiceBase
    {
        [HttpGet]
        [Route("/api/Mobile/Elevators")]
        public async Task<ActionResult<List<ElevatorTemplate>>> QueryElevators()
        {
            using var db = await GetDb();

			var card = await GetUserCard(db);
			var baseQuery = new List<Elevator>();
            var assignedFloors = new List<Floor>();

			if (card == null) return Unauthorized();

			// Master users skip group checks: every floor's parent elevator is expanded back to
			// all of that elevator's floors, and Distinct removes the repeats that arise because
			// each elevator is reached once per floor.
			if (card.User.IsMaster)
			{
                assignedFloors = await db.Floors
                    .FilterSoftDeleted()
                    .Include(e => e.Parent)
                    .Select(e => e.Parent)
                    .SelectMany(e => e.Floors)
                    .Distinct().ToListAsync();

				// The reader, panel, site and partition are loaded here because the template
				// building below dereferences all of them.
				baseQuery = await db.Elevators
					.FilterSoftDeleted()
					.Include(e => e.Reader)
					.Include(e => e.ParentPanel)
					.ThenInclude(e => e.Site)
					.ThenInclude(e => e.Partition)
					.Where(e => card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId))
					.FilterSoftDeleted()
					.Distinct().ToListAsync();
			}
			else
            {
                // The chain runs card, then user, then privilege groups, then assigned floors, so
                // only floors granted through the user's enabled groups are collected.
                assignedFloors = await db.Cards
                    .FilterSoftDeleted()
					.Where(e => e.Id == card.Id)
					.Select(e => e.User)
					.FilterSoftDeleted()
					.SelectMany(e => e.AccessPrivillegeGroups)
					.Select(e => e.AccessPrivilegeGroup)
					.Where(e => !e.Disabled)
					.FilterSoftDeleted()
					.SelectMany(e => e.FloorsAssigned)
					.Select(e => e.Floor)
					.ToListAsync();

				// This is the same chain ending at each floor's parent elevator; Distinct keeps
				// one entry per elevator even when several of its floors are assigned.
				baseQuery = await db.Cards
					.FilterSoftDeleted()
					.Where(e => e.Id == card.Id)
					.Select(e => e.User)
					.FilterSoftDeleted()
					.SelectMany(e => e.AccessPrivillegeGroups)
					.Select(e => e.AccessPrivilegeGroup)
					.Where(e => !e.Disabled)
					.FilterSoftDeleted()
					.SelectMany(e => e.FloorsAssigned)
					.Join(db.Elevators, e => e.Floor.ParentlId, e => e.Id, (a, e) => e)
					.Include(e => e.Reader)
					.Include(e => e.ParentPanel)
					.ThenInclude(e => e.Site)
					.ThenInclude(e => e.Partition)
					.FilterSoftDeleted()
					.Distinct().ToListAsync();
			}

			// Replacing each elevator's Floors in memory with the matched subset means a
			// non-master user sees only the floors they were granted.
			foreach (var item in baseQuery)
			{
                item.Floors = assignedFloors.Where(e => e.ParentlId == item.Id).ToList();
			}

            // FirstOrDefaultAsync yields false when the card has no mobile credential, and that
            // value later becomes 1 in the reader template instead of 0.
            var visitorAccess = await db.MobileCredentials
                .Where(a => a.CardId == card.Id)
                .Select(e => e.HasVisitorAccessLink)
                .FirstOrDefaultAsync();

			var elevators = new List<ElevatorTemplate>();

			foreach (var elevator in baseQuery)
			{
				var floors = new List<FloorTemplate>();

				foreach (var floor in elevator.Floors)
				{
                    floors.Add(new FloorTemplate(floor.Id, floor.Name, floor.ParentlId, floor.Parent.Name));
				}

                // Elevators without a reader are left out of the result.
                if(elevator.Reader != null)
                    elevators.Add(new ElevatorTemplate(elevator.Name, elevator.Id, new ReaderTemplate(elevator.Reader.Name, elevator.ParentPanel.Site.Name, elevator.Reader.Id, elevator.ParentPanel.SiteId, visitorAccess ? 0 : 1, elevator.ParentPanel.PartitionId), new PartitionTemplate(elevator.ParentPanel.Partition.Name, elevator.ParentPanel.Partition.Id), floors));
			}

			return Ok(elevators);

        }

        [HttpGet]
        [Route("/api/Mobile/VisitorPasses/Reader/{readerId}")]
        public async Task<ActionResult> QueryVisitorPasses([FromRoute] int readerId, [FromQuery] QueryVisitorAccessLink request)
        {
            using var db = await GetDb();

            var card = await GetUserCard(db);

            if (card == null) return Unauthorized();

            // Passes match on the card's user rather than the card itself, so passes issued
            // through any of the same user's cards are included. DoorId and DoorType take the
            // inside door first, then the outside door, then 0 or Barrier.
            var query = db.VisitorAccessLink.Include(e=> e.MobileCredential.Card).Include(e=> e.Reader.InsideDoor)
                .Where(a => a.MobileCredential != null && a.ReaderId == readerId && a.MobileCredential.Card.UserId == card.UserId)
                .OptionalFilter(request.Filter)
                .Select(e => new VisitorAccessLinkInfo {
                    Id = e.Id,
                    Identifier = e.Identifier,
                    DoorId = e.Reader.InsideDoor != null ? e.Reader.InsideDoor.Id : e.Reader.OutsideDoor != null ? e.Reader.OutsideDoor.Id : 0,
                    DoorType =  e.Reader.InsideDoor != null ? e.Reader.InsideDoor.DoorType : e.Reader.OutsideDoor != null ? e.Reader.OutsideDoor.DoorType : DoorType.Unknown,
                    Reader = e.Reader,
                    ExpiresOn = e.ExpiresOn,
                    StartedOn = e.StartedOn,
                    NumOfUses = e.NumOfUses,
                    ReaderName = e.Reader.Name,
                    Disabled = e.Disabled,
                    CreatedOn = e.CreatedOn,
                });

            // A null request or IsActive true returns passes that are enabled and not yet expired.
            // Otherwise the query returns disabled or expired ones, so a pass that expired
            // yesterday appears only in the inactive list.
            if(request != null && !request.IsActive)
                query = query.Where(e => e.Disabled || e.ExpiresOn < DateTime.UtcNow);
            else
                query = query.Where(e => !e.Disabled && e.ExpiresOn >= DateTime.UtcNow);

            // The default ordering puts the latest expiry first.
            return Ok(await DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.DESC, "ExpiresOn")));

        }
        [HttpPost]
        [IgnoreLicenseRequestFilter]
        [Route("/api/Mobile/Elevators/Pulse/{readerId}")]
        public async Task<ActionResult> SendCredentialToElevatorPanel([FromRoute] int readerId)
        {
            using var db = await GetDb();
            var tenant = await GetTenant();
            var card = await GetUserCard(db);

            if (card == null) return Unauthorized();

            // Users barred from remote unlock get the same Unauthorized answer as a missing card.
            if(card.User.PreventRemoteUnlock) return Unauthorized();

            var panel = await FindElevatorByUserPermission(card, readerId);

            // A null lookup becomes a not-found error naming the readerId.
            if (panel == null) return ReturnNotFoundError(nameof(readerId), readerId);

            // The panel is addressed by its MAC address and the reader's index on it, and the
            // credential is identified by the card's site code and unsigned number.
            _webLink.SendMobileCredential(tenant.Id, 1, panel.ParentPanel.PanelMacAddress, panel.Reader.IndexOnPanel, panel.ParentPanel.Id, panel.ParentPanel.SiteId, card.SiteCode, card.UnsignedCardNumber);

            // Both timestamps are written only after the send; each reads UtcNow separately.
            await _panelDataManager.LastAccessGranted(tenant.Id, card.Id, DateTime.UtcNow);
            await _panelDataManager.LastCardSwiped(tenant.Id, card.Id, DateTime.UtcNow);
            return Ok(new ValueResponse<int>(1));
        }
    }

}
