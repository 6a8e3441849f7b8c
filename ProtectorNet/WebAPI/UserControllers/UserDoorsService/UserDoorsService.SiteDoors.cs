/*
 * Builds the list of doors the signed-in cardholder may open, grouped by site and partition. It
 * resolves the caller's card and picks one of two reader queries: master users get every live
 * reader in their partitions, and other users get readers granted through enabled privilege
 * groups. That query runs twice, first for site ids and then for reader details. Site and
 * partition names are loaded once and joined to each group in memory.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using ProtectorNet.Db;
using ProtectorNet.NCE.Expressions;
using static Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    public partial class UserDoorsService : UserServiceBase
    {
        /// <summary>
        /// returns all sites for the user with readers that can be accessed by the user
        /// </summary>
        [HttpGet("/api/Mobile/Doors")]
        public async Task<ActionResult<List<SiteAndReaderTemplate>>> QuerySiteDoors()
        {
            using var db = await GetDb();

            var card = await GetUserCard(db);
            // A missing card ends the request with 401 before any reader query runs.
            if (card == null) { return Unauthorized(); }


            IQueryable<Reader> doorsQuery;
            if (card.User.IsMaster) //instead of using control (which is slower) and which may not provide all doors.
            {
                // Only readers whose parent panel has at least one door and sits in one of the
                // user's partitions are kept.
                doorsQuery = db.Readers
                    .FilterSoftDeleted()
                    .Include(e => e.ParentPanel)
                        .ThenInclude(e => e.Partition)
                    .Where(e => e.ParentPanel.Doors.Count > 0 && card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId));
            }
            else
            {
                // Walks card to user to privilege groups to readers, dropping soft-deleted rows
                // and disabled groups at each step, so one reader reachable through two groups
                // appears twice here.
                doorsQuery = db.Cards
                .FilterSoftDeleted()
                .Where(e => e.Id == card.Id)
                .Select(e => e.User)
                .FilterSoftDeleted()
                .SelectMany(e => e.AccessPrivillegeGroups)
                .Select(e => e.AccessPrivilegeGroup)
                .Where(e => !e.Disabled)
                .FilterSoftDeleted()
                .SelectMany(e => e.ReadersAssigned)
                .Where(e => e.Reader.DeletedOn == null)
                .Select(e => e.Reader);
            }

            // Yields false when the card has no mobile credential, and every reader below then
            // gets 1.
            bool visitorAccess = await db.MobileCredentials.Where(a => a.CardId == card.Id)
                .Select(a => a.HasVisitorAccessLink)
                .FirstOrDefaultAsync();

            // Runs doorsQuery synchronously only to collect the site ids of the permitted readers.
            var doors = doorsQuery.Select(a => new
            {
                a.Id,
                a.Name,
                SiteId = a.ParentPanel.SiteId
            }).ToList();


            // Keeps each site id once, in first-seen order.
            var siteIds = new List<int>();
            foreach (var d in doors)
            {
                if (!siteIds.Contains(d.SiteId))
                {
                    siteIds.Add(d.SiteId);
                }
            }

            var siteAndDeployment = await db.Sites.FilterSoftDeleted()
                .Where(a => siteIds.Contains(a.Id))
                .Select(a => new SiteAndDeployment(a.Id, a.Name, a.PartitionId, a.Partition.Name))
                .ToListAsync();


            // Runs doorsQuery a second time. The visitor field is 0 when visitorAccess is true and
            // 1 otherwise.
            var readers = await doorsQuery.Select(a => new ReaderTemplate
                (
                    a.Name,
                    a.ParentPanel.Site.Name,
                    a.Id,
                    a.ParentPanel.SiteId,
                    visitorAccess ? 0 : 1,
                    a.ParentPanel.PartitionId
                ))
                .ToListAsync();

            // Removes duplicates from overlapping privilege groups and keeps the first row for
            // each reader id.
            var readerTemplates = readers.DistinctBy(a => a.Id).ToList();

            var results = new List<SiteAndReaderTemplate>();
            var partitionSiteReaders = new List<PartitionSiteReader>();

            // Groups by site id and partition id together: readers in (site 1, partition 2), (1,
            // 2) and (1, 3) give two entries. The first reader of a pair creates its entry, which
            // takes its names from the site lookup.
            foreach (var readerData in readerTemplates)
            {
                var found = results.Where(e => e.SiteId == readerData.ParentPanelSiteId && e.PartitionId == readerData.ParentPartitionId).FirstOrDefault();
                if (found != null)
                    found.Readers.Add(readerData);
                else
                    results.Add(new SiteAndReaderTemplate(
                        siteAndDeployment.Where(a=>a.SiteId==readerData.ParentPanelSiteId).FirstOrDefault().SiteName,
                        siteAndDeployment.Where(a=>a.SiteId==readerData.ParentPanelSiteId).FirstOrDefault().PartitionName,
                        readerData.ParentPanelSiteId,
                        readerData.ParentPartitionId,
                        readerData));
            }


            return Ok(results);
        }
    }

}
