/*
 * Returns the elevators in one partition that the signed-in cardholder may use, each shaped into
 * an ElevatorTemplate with its reader, site, partition and floors. The caller's card is loaded
 * first. A master user gets every elevator on a panel in the partition, when it is one of their
 * partitions. Any other user gets only elevators reached through floors granted by privilege
 * groups that are not Disabled. Floors are fetched in a separate query and attached to each
 * elevator by matching ParentlId to the elevator's Id. The mobile credential's visitor-access
 * flag then sets one reader value shared by every elevator.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    /// <summary>
    /// Controller for actions pertaining to Doors
    /// </summary>
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "user-access")]
    public partial class UserDoorsService : UserServiceBase
    {
        [HttpGet("/api/Mobile/Elevators/{partitionId}")]
        public async Task<ActionResult<List<ElevatorTemplate>>> QueryElevatorsByPartition([FromRoute] int partitionId)
        {
            using MainDatabaseContext db = await GetDb();

            Card? card = await GetUserCard(db);

            List<Elevator> baseQuery = new List<Elevator>();

            // With no card the request ends with 401 before any elevator or floor query runs.
            if (card is null) return Unauthorized();

            List<Floor> assignedFloors = new List<Floor>();

            if (card.User.IsMaster)
            {
                // Goes from each floor up to its elevator in the partition and back down to all of
                // that elevator's floors. An elevator with 3 floors is reached 3 times, giving 9
                // rows, which Distinct reduces to 3.
                assignedFloors = await db.Floors
                    .FilterSoftDeleted()
                    .Include(e => e.Parent)
                    .Select(e => e.Parent)
                    .Where(e => e.ParentPanel.PartitionId == partitionId)
                    .SelectMany(e => e.Floors)
                    .Distinct()
                    .ToListAsync();

                // The reader, panel, site and partition are included because the template-building
                // loop below reads all of them.
                baseQuery = await db.Elevators
                    .FilterSoftDeleted()
                    .Include(e => e.Reader)
                    .Include(e => e.ParentPanel)
                    .ThenInclude(e => e.Site)
                    .ThenInclude(e => e.Partition)
                    .FilterSoftDeleted()
                    .Distinct()
                    .Where(e => e.ParentPanel.Elevators.Count > 0
                        && e.ParentPanel.PartitionId == partitionId
                        && card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId))
                    .ToListAsync();
            }
            else
            {
                // Collects floors from every enabled privilege group of the card's user. These
                // floors are not limited to the partition here; only floors whose elevator is in
                // baseQuery are used later.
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

                // Yields the parent elevator of each granted floor, kept only when its panel is in
                // the partition. An elevator reached through several granted floors collapses to
                // one entry through Distinct.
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
                    .Where(e => e.ParentPanel.PartitionId == partitionId)
                    .Distinct()
                    .ToListAsync();
            }


            foreach (var item in baseQuery)
            {
                // Overwrites each elevator's Floors with the matching assignedFloors entries, so a
                // non-master user sees only granted floors.
                item.Floors = assignedFloors.Where(e => e.ParentlId == item.Id).ToList();
            }
            // Gives false when the card has no mobile credential row.
            bool visitorAccess = await db.MobileCredentials.Where(a => a.CardId == card.Id)
                                                     .Select(a => a.HasVisitorAccessLink)
                                                     .FirstOrDefaultAsync();
            List<ElevatorTemplate> elevators = new List<ElevatorTemplate>();
            foreach (Elevator? elevator in baseQuery)
            {
                List<FloorTemplate> floors = new List<FloorTemplate>();
                foreach (Floor? floor in elevator.Floors)
                {
                    floors.Add(new FloorTemplate(floor.Id, floor.Name, floor.ParentlId, floor.Parent.Name));
                }
                elevators.Add(
                    new ElevatorTemplate(
                        elevator.Name,
                        elevator.Id,
                        new ReaderTemplate(
                            elevator.Reader.Name,
                            elevator.ParentPanel.Site.Name,
                            elevator.Reader.Id,
                            elevator.ParentPanel.SiteId,
                            visitorAccess ? 0 : 1,
                            elevator.ParentPanel.PartitionId),
                        new PartitionTemplate(elevator.ParentPanel.Partition.Name, elevator.ParentPanel.Partition.Id),
                        floors));
            }

            // When no elevator qualifies, this still returns 200 with an empty list.
            return Ok(elevators);
        }
    }
}
