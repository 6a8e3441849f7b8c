/*
 * Lists the doors the signed-in cardholder may open in one partition, grouped by site. The
 * caller's card is resolved first, then a reader query is built: every door-bearing reader for
 * master users of that partition, or readers reached through the user's enabled access groups
 * otherwise. That query runs twice, once to gather site ids for a name lookup and once to build
 * reader templates, which are then bucketed per site.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService;

[Route("[controller]")]
[Authorize(AuthenticationSchemes = "user-access")]
public partial class UserDoorsService : UserServiceBase
{
    [HttpGet("/api/Mobile/Doors/{partitionId}")]
    public async Task<ActionResult<List<SiteAndReaderTemplate>>> GetDoorsByPartition([FromRoute] int partitionId)
    {
        using var dbContext = await GetDb();

        var card = await GetUserCard(dbContext);

        // A request whose user has no resolvable card gets 401 before any reader query is built.
        if (card is null)
        {
            return Unauthorized();
        }

        IQueryable<Reader> doorsInPartitionQuery;

        if (card.User.IsMaster)
        {
            // Master users get every reader whose parent panel has at least one door and sits in
            // the requested partition, when that partition is one of theirs.
            doorsInPartitionQuery = dbContext.Readers
                .FilterSoftDeleted().Include(e => e.ParentPanel)
                .Where(e => e.ParentPanel.Doors.Count > 0 && e.ParentPanel.PartitionId == partitionId && card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId));
        }
        else
        {
            // Each hop from card to user, access group and reader drops soft-deleted rows, and
            // disabled groups are skipped as well.
            doorsInPartitionQuery = dbContext.Cards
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
                .Select(e => e.Reader)
                .Where(e => e.ParentPanel.PartitionId == partitionId)
                .Distinct();
        }

        // With no mobile credential row for the card, this yields false.
        var visitorAccess = await dbContext.MobileCredentials
            .Where(a => a.CardId == card.Id)
            .Select(a => a.HasVisitorAccessLink).FirstOrDefaultAsync();

        // This first run only collects the readers' site ids, made distinct in the loop below.
        var unsortedData = await doorsInPartitionQuery.Select(a =>
            new
            {
                a.Id,
                a.Name,
                a.ParentPanel.SiteId
            }).ToListAsync();

        var siteIds = new List<int>();

        foreach (var door in unsortedData)
        {
            if (!siteIds.Contains(door.SiteId))
                siteIds.Add(door.SiteId);
        }

        var siteDeployment = await dbContext.Sites.FilterSoftDeleted().Where(a => siteIds.Contains(a.Id) && a.PartitionId == partitionId)
        .Select(a => new SiteAndDeployment(a.Id, a.Name,
        a.PartitionId, a.Partition.Name)).ToListAsync();

        // The flag is inverted here: true gives 0 and false gives 1.
        var readerData = doorsInPartitionQuery.Select(a =>
            new ReaderTemplate(
                a.Name, a.ParentPanel.Site.Name, a.Id, a.ParentPanel.SiteId,
                visitorAccess ? 0 : 1, a.ParentPanel.PartitionId
            ))
            .ToList();

        var groupedData = new List<SiteAndReaderTemplate>();

        foreach (var readerTemplate in readerData)
        {
            // The first reader seen for a site creates its group and later readers join it, so
            // groups follow query order.
            var site = groupedData.Where(c => c.SiteId == readerTemplate.ParentPanelSiteId).FirstOrDefault();

            if (site != null)
                site.Readers.Add(readerTemplate);
            else
                groupedData.Add(new SiteAndReaderTemplate(siteDeployment.Where(c => c.SiteId == readerTemplate.ParentPanelSiteId).FirstOrDefault().SiteName,
                siteDeployment.Where(c => c.SiteId == readerTemplate.ParentPanelSiteId).FirstOrDefault().PartitionName, readerTemplate.ParentPanelSiteId, readerTemplate.ParentPartitionId, readerTemplate));
        }

        return Ok(groupedData);
    }
}
