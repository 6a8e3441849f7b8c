/*
 * Assembles input-configuration report rows for the given partitions. Raw rows come from a
 * database query. They are narrowed to panels the session may see and to rows whose relay sites
 * fall in a valid partition. A first scan gathers every panel id and relay index the rows target,
 * so all candidate relays load in one query. A second pass turns numeric action and usage codes
 * into descriptions and resolves each row's targets to relay names from that loaded set.
 */
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Health;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using System.Data;

namespace ProtectorNet.Reports
{
    public partial class ReportQueries : IReportQueries
    {
        public async Task<IEnumerable<InputConfigurationEntry>> BuildInputConfigurationQuery(IAdminSession session, MainDatabaseContext db, IEnumerable<Partition> validPartitions)
        {
            var readValues = await _databaseOperations.QueryInputConfiguration(db.Database.GetDbConnection(), validPartitions.Select(a => a.Id).ToArray());

            var panelIds = new List<int>();
            var indexes = new List<int>();

            var validPartIds = validPartitions.Select(a => a.Id).ToList();
            // Panel ids the session can see under either permission, excluding soft-deleted
            // panels; rows on any other panel are dropped.
            var validPanels = await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_Configuration)
                .Select(e => e.Id)

                .ToListAsync();

            // The filter is deferred, so it runs again every time readValues is enumerated: in
            // both passes below and again by the caller.
            readValues = readValues.Where(a =>
            {
                if (!validPanels.Contains(a.PanelId))
                    return false;

                // RelaySites is a comma-separated list of ids compared with the valid partition
                // ids. A row survives if any one matches, so "3,7" with valid {7} is kept, and a
                // row with no relay sites is always kept. A non-numeric entry makes int.Parse
                // throw.
                if (!string.IsNullOrEmpty(a.RelaySites))
                {
                    var sites = a.RelaySites.Split(',');
                    var found = sites.Where(e => validPartIds.Contains(int.Parse(e)));

                    if (!found.Any())
                        return false;
                }

                return true;
            });

            // This pass only gathers panel ids and relay indexes so the relay query below can be
            // bounded; rows without targets contribute nothing.
            foreach (var item in readValues)
            {
                if (string.IsNullOrEmpty(item.Targets))
                    continue;

                if (!panelIds.Contains(item.PanelId))
                    panelIds.Add(item.PanelId);

                if (item.PanelType == "PRSInputConfiguration")
                {
                    // PRS targets hold three pipe-separated numbers (output type, match type,
                    // match data) that, together with the action code, expand to relay indexes;
                    // any other count yields no indexes.
                    var values = item.Targets.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(e => int.Parse(e)).ToList();

                    if (values.Count == 3 && item.InputActionCodeVal != null)
                    {
                        var outputType = values[0];
                        var macthType = values[1];
                        var matchData = values[2];

                        var tempIndex = PRSActionHelper.ParseOutputIndex((PanelActionCode)item.InputActionCodeVal.Value, outputType, macthType, matchData);

                        foreach (var ind in tempIndex)
                        {
                            if (!indexes.Contains(ind))
                                indexes.Add(ind);
                        }
                    }
                }
                else
                {
                    // Other panel types store plain comma-separated relay indexes; TryParse skips
                    // bad tokens, so "4,x,9" gives 4 and 9.
                    var tempIds = item.Targets.Split(',');

                    foreach (var targetId in tempIds)
                    {
                        if (int.TryParse(targetId, out int val))
                            if (!indexes.Contains(val))
                                indexes.Add(val);
                    }
                }
            }

            // Indexes are pooled across all panels, so this can also load a relay whose index was
            // targeted only on another panel; the lookup below matches panel and index together so
            // such relays are never credited to the wrong row.
            var allAvailableRelays = await db.Sites.Where(a => validPartIds.Contains(a.PartitionId)).SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.RelayConfigurationItems)
                .Where(a => panelIds.Contains(a.ParentPanelId) && indexes.Contains(a.IndexOnPanel))
                .ToListAsync();

            foreach (var item in readValues)
            {
                // Panel types not listed here leave their action and usage descriptions unset; a
                // PRS row without an action code reads "No Action".
                switch (item.PanelType)
                {
                    case "IOInputConfiguration":
                        item.InputActionCode = DescriptiveEnumHelper.GetDescriptionForEnum((InputActionCode)item.InputActionCodeVal.Value);
                        item.InputUsage = DescriptiveEnumHelper.GetDescriptionForEnum((IOInputUsage)item.InputUsageVal);
                        break;
                    case "ODMInputConfiguration":
                        item.InputActionCode = DescriptiveEnumHelper.GetDescriptionForEnum((InputActionCodeOld)item.InputActionCodeVal.Value);
                        item.InputUsage = DescriptiveEnumHelper.GetDescriptionForEnum((IOInputUsage)item.InputUsageVal);
                        break;
                    case "PRSInputConfiguration":
                        item.InputActionCode = item.InputActionCodeVal != null ? DescriptiveEnumHelper.GetDescriptionForEnum((PanelActionCode)item.InputActionCodeVal.Value) : "No Action";
                        item.InputUsage = DescriptiveEnumHelper.GetDescriptionForEnum((IOInputUsage)item.InputUsageVal);
                        break;
                }

                if (string.IsNullOrEmpty(item.Targets))
                    continue;

                // Indexes are recomputed per row because the first pass merged them across all
                // rows.
                List<int> outputIndexes = new List<int>();

                if (item.PanelType == "PRSInputConfiguration")
                {
                    var values = item.Targets.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(e => int.Parse(e)).ToList();

                    if (values.Count == 3 && item.InputActionCodeVal != null)
                    {
                        var outputType = values[0];
                        var macthType = values[1];
                        var matchData = values[2];

                        outputIndexes = PRSActionHelper.ParseOutputIndex((PanelActionCode)item.InputActionCodeVal.Value, outputType, macthType, matchData);
                    }
                }
                else
                {
                    var tempIds = item.Targets.Split(',');
                    foreach (var targetId in tempIds)
                    {
                        if (int.TryParse(targetId, out int val))
                            outputIndexes.Add(val);
                    }
                }

                foreach (var val in outputIndexes)
                {
                    // Each target index resolves to the relay with that index on the row's own
                    // panel; a miss, for example index 5, is listed as "Unknown (5)". Repeated
                    // indexes produce repeated names.
                    var foudnItem = allAvailableRelays.Where(e => e.ParentPanelId == item.PanelId && e.IndexOnPanel == val).FirstOrDefault();

                    if (foudnItem == null)
                        item.TargetNames.Add("Unknown (" + val.ToString() + ")");
                    else
                        item.TargetNames.Add(foudnItem.Name);
                }
            }

            // The deferred filtered sequence is returned rather than a materialized list.
            return readValues;
        }
    }
}
