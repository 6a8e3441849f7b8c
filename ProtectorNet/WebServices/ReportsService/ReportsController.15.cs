/*
 * Builds three reports. The first is a paged health-issue history that reduces each issue's events
 * to its latest state and then attaches that issue's full event timeline. The second is a filtered
 * panel network configuration query returned unexecuted, so the caller can page or export it. The
 * third is an input configuration CSV export: it resolves the session's accessible partitions,
 * loads input tags, tag groups, actor configs, action outputs and tag group memberships, and
 * passes them to a generator. The first two take the database context and session from the caller,
 * while the CSV method resolves both itself.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract.ReportService;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Identity;
using ProtectorNet.Health.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.TaskManager.GoldTags;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using System.Globalization;
using LogEntry = ProtectorNet.Db.LogEntry;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Config;
using ProtectorNet.CacheTools;
using ProtectorNet.CacheTools.Redis;
using ProtectorNet.Controllers.Gen1.Abstract.VideoService;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE.MSSQL;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Common.Models;
using ProtectorNet.Lockset.Provider.Data.DriverData;
using ProtectorNet.Health;

namespace ProtectorNet.WebServices.ReportsService;

public partial class ReportsController : SydeRo
{
    public async Task<ReportResponse<HealthHistory>> GetReport(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db, List<HealthIssueType> healthTypes, List<OrderBy> orderBy)
    {
        // Each issue becomes one row holding the date, type and status of its newest event inside
        // the window, and both ends of the window are exclusive. For example, if issue 7 has
        // Active at 10:00 and Resolved at 11:00, it yields one row dated 11:00 with status
        // Resolved.
        var issues = db.HealthIssues
            .Where(e => e.OccurredOn > request.StartDate && e.OccurredOn < request.StopDate)
            .GroupBy(e => e.IssueId)
            .Select(e => new HealthHistory()
            {
                IssueId = e.Key,
                Date = e.OrderByDescending(e => e.OccurredOn).First().OccurredOn,
                Type = e.OrderByDescending(e => e.OccurredOn).First().Type,
                Status = e.OrderByDescending(e => e.OccurredOn).First().Status,
            });

        // This filter runs after grouping, so it matches an issue's latest status in the window,
        // not any earlier event's status.
        if (request.Status.HasValue)
            issues = issues.Where(e => (int)e.Status == ((int)request.Status.Value));

        if (healthTypes?.Count > 0)
            issues = issues.Where(e => healthTypes.Contains(e.Type));

        // The count is taken before paging, so it covers every matching issue, not just the
        // current page.
        var totalRows = await issues.CountAsync();

        issues = issues.HandleOrderBy(orderBy);
        // CurrentPage is treated as 1-based: page 3 with PageSize 20 skips 40 rows and takes 20.
        issues = issues.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

        var result = await issues.ToListAsync();

        var issueIds = result.Select(e => e.IssueId).ToArray();
        // This query filters only by issue id, not by date, so a timeline can include events
        // outside StartDate and StopDate.
        var records = await db.HealthIssues.Where(e => issueIds.Contains(e.IssueId)).ToListAsync();

        var culture = new CultureInfo(session.Language);

        foreach (HealthHistory item in result)
        {
            // If the tracker does not know an issue's type, the loop skips it and never assigns
            // its Records.
            if (!_healthTracker.TryGetIssue(session.TenantId, item.Type, out var issue))
                continue;

            // Timelines are ordered oldest first, and status, type and value texts are localized
            // with the session's language culture.
            item.Records = records.Where(e => e.IssueId == item.IssueId)
            .OrderBy(e => e.OccurredOn)
            .Select(e => new HealthRecord()
            {
                Date = e.OccurredOn,
                Status = e.Status.GetDescription(culture),
                Type = e.Type.GetDescription(culture),
                Value = ReportHelpers.GetHealthValueString(issue, e.HealthValue, culture)
            }).ToList();
        }

        return new ReportResponse<HealthHistory>(totalRows, request.CurrentPage, request.PageSize, result);
    }

    /// <summary>
    /// The date range here is inclusive, unlike the health history. A null or empty validPartIds
    /// list applies no partition filter.
    /// </summary>
    public async Task<IOrderedQueryable<PanelNetworkConfigurationItem>> PanelNetworkConfigurationReport(PanelNetworkConfigurationListReport request, IAdminSession session, MainDatabaseContext db, List<int> validPartIds)
    {
        var data = db.PanelNetworkConfigurationItems
            .Where(e => e.UpdateDate >= request.StartDate && e.UpdateDate <= request.StopDate);

        if (validPartIds?.Count > 0)
            data = data.Where(e => validPartIds.Contains(e.PartitionId));

        if (!string.IsNullOrWhiteSpace(request.TargetIP))
            data = data.Where(e => e.Host == request.TargetIP);

        // A zero or negative panel id, connection status or driver status is treated as no filter.
        if (request.PanelDatabaseId.HasValue && request.PanelDatabaseId.Value > 0)
            data = data.Where(e => e.PanelDatabaseId == request.PanelDatabaseId.Value);

        if (request.ConnectionStatus.HasValue && request.ConnectionStatus.Value > 0)
            data = data.Where(e => e.ConnectionStatus == request.ConnectionStatus.Value);

        if (request.DriverStatus.HasValue && request.DriverStatus.Value > 0)
            data = data.Where(e => e.DriverStatus == request.DriverStatus.Value);

        var result = data.OrderByDescending(e => e.UpdateDate);
        return result;
    }

    public async Task<IActionResult> GetInputConfigurationCSVUsingNCE(InputConfigurationReportCSV request, int[] partitionIds)
    {
        var db = Services.GetRequiredService<MainDatabaseContext>();
        var session = AttachAdminToSession<HCCustomSession>();

        List<Partition> partitions = new List<Partition>();
        // The setup record exists only to resolve the session's partition access through
        // TryGetAccess.
        var actualSetup = new HCViewSetupRecord(EntryType.View, (int)SetupFlags.NoFlags, "CSVReport", "Reports", "CSV Report", null, null, 9999)
        {
            CustomSetup = new CustomSetup() { Unrestricted = true }
        };

        var access = actualSetup.TryGetAccess(session, out bool unrestricted, out var partIds);
        var partitionQuery = await access.GetPartitionsListQuery(db, session, ReferenceListQuery);
        // With no partition ids requested, the export covers up to 5000 accessible partitions.
        // Otherwise, requested ids outside the accessible query are silently dropped.
        if (partitionIds == null || partitionIds.Length == 0)
        {
            var limited = partitionQuery.Take(5000).AsNoTracking();
            partitions = limited.ToList();
        }
        else
            partitions = partitionQuery.Where(p => partitionIds.Contains(p.Id)).ToList();

        var partitionIdArr = partitions.Select(p => p.Id);
        var hcPartitionIdArr = partitions.Select(p => p.UniqueId);
        // ToList loads the rows first so the conversion runs in memory. The converted sequence is
        // lazy and is converted again each time it is enumerated.
        var input_tags = db.Tags.Where(p => partitionIdArr.Contains(p.PartitionId) && p.Type.IsInput)
            .ToList().Select(e => e.ToHCHardwareTag());
        var input_tagGroups = db.TagGroups.Where(p => partitionIdArr.Contains(p.PartitionId) && p.Type.IsInput)
            .ToList().Select(e => e.ToHCTaggroup());
        var tagIdArr = input_tags.Select(t => t.UniqueId);
        // Actor configs are matched by partition UniqueId, while the other tables use the numeric
        // partition Id.
        var actor_configs = db.ActorConfigs.Where(p => hcPartitionIdArr.Contains(p.PartitionUniqueId))
            .ToList().Select(e => e.ToHCActorConfigSetup());

        var action_outputs = db.ActionOutputs.Where(p => partitionIdArr.Contains(p.PartitionId))
             .ToList().Select(e => e.ToHCActionOutputSetup());
        var taggroup_members = db.TaggroupMembers.Where(t => tagIdArr.Contains(t.ConfiguredTagKey)).ToList();

        // Indexes memberships by tag key so the generator can look up each tag's groups.
        var tagGroupMembersIndex = taggroup_members
            .GroupBy(t => t.ConfiguredTagKey)
            .ToDictionary(p => p.Key, p => p.ToList());

        InputConfigEntryGenerator generator = new InputConfigEntryGenerator();
        var entries = generator.CreateEntries(request.StartDate, input_tags, input_tagGroups, actor_configs, action_outputs, tagGroupMembersIndex);

        // CreateEntries returns groups of rows, which are flattened into one CSV.
        var csvString = csvCreator.Convert(entries.SelectMany(r => r));
        var csvBytes = ExceptionCatch(() => csvCreator.GetFile(csvString));
        EventLog.WriteCurrentServiceOperation($"Downloaded input configuration CSV");

        // The stamp is the server's local date as two-digit day, two-digit month and four-digit
        // year.
        var dtStamp = DateTime.Now.ToString("ddMMyyyy");
        return new FileContentResult(csvBytes, "text/csv")
        {
            FileDownloadName = $"input_config_export_{dtStamp}.csv"
        };
    }
}
