/*
 * Builds one page of health-issue history in two database passes: a grouped query reduces in-range
 * rows to each issue's latest state, which is filtered, counted, ordered and paged, then a second
 * query loads the returned issues' rows as time-sorted records. Issues whose type the tracker
 * lacks for the tenant get no records.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Abstract;

namespace ProtectorNet.Reports;

public partial class ReportQueries : IReportQueries
{
    public async Task<ReportResponse<HealthHistory>> BuildHealthHistoryQuery(
    HealthHistoryReportBase request, IAdminSession session, Db.MainDatabaseContext db, List<HealthIssueType>? healthTypes, List<OrderBy> orderBy)
    {
        // Both date bounds are exclusive, and Date, Type and Status all come from each group's
        // newest row, so the filters below act on the latest state only.
        IQueryable<HealthHistory> Querry = db.HealthIssues
                        .Where(e => e.OccurredOn > request.StartDate && e.OccurredOn < request.StopDate)
                        .GroupBy(e => e.IssueId)
                        .Select(e => new HealthHistory
                        {
                            IssueId = e.Key,
                            Date = e.OrderByDescending(e => e.OccurredOn).First().OccurredOn,
                            Type = e.OrderByDescending(e => e.OccurredOn).First().Type,
                            Status = e.OrderByDescending(e => e.OccurredOn).First().Status
                        });

        if (request.Status.HasValue)
            Querry = Querry.Where(e => (int)e.Status == (int)request.Status.Value);

        if (healthTypes?.Count > 0)
            Querry = Querry.Where(e => healthTypes.Contains(e.Type));

        // Counted before paging, so the total covers every matching issue, not just this page.
        var totalRecords = await Querry.CountAsync();
        Querry = ReportHelpers.HandleOrderBy(Querry, orderBy);
        // A page size of zero returns every issue; pages start at 1, so page 2 of size 10 skips
        // 10.
        if (request.PageSize != 0)
            Querry = Querry.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

        var result = await Querry.ToListAsync();
        var issueIds = result.Select(e => e.IssueId).ToArray();
        // Loads every row of these issues, including rows outside the date range.
        var recordss = await db.HealthIssues.Where(e => issueIds.Contains(e.IssueId)).ToListAsync();
        var culture = new CultureInfo(session.Language);
        foreach (var item in result)
        {
            //if the issue type is not tracked, continue
            if (!this._healthTracker.TryGetIssue(session.TenantId, item.Type, out IHealthIssue issueMain))
                continue;
            
            // Each record keeps the value stored with it.
            item.Records = recordss
                .Where(e => e.IssueId == item.IssueId).OrderBy(e=>e.OccurredOn).Select(e => new HealthRecord
                {
                    OccurredOn = e.OccurredOn,
                    Status = e.Status,
                    Value = e.Value,
                }).ToList();
        }

        return new ReportResponse<HealthHistory>(totalRecords, request.CurrentPage, request.PageSize, result);

    }
}
