/*
 * Mirrors the partitions, zones and access codes that a RENBELIX panel reports into the tables of
 * MainDatabaseContext, where a live row is one that passes FilterSoftDeleted. Every method takes a
 * DbContext that must be a MainDatabaseContext, because each one casts it with "as" and any other
 * type gives a null context. Writing a partition cascades downward: each of its zones and access
 * codes is first added or updated by panel and SystemIndex, then linked to it through
 * PartitionZone and PartitionAccessCode rows. SyncPanelAsync drives that flow inside one
 * transaction, then soft-deletes whatever the panel no longer reports. Most write methods save on
 * their own, so all-or-nothing behaviour needs an enclosing transaction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs;
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
namespace ProtectorNet.Alarm.RENBELIX
{
    /// <summary>
    /// Keeps no data of its own beyond the logger and factory; everything lives in the context each
    /// call receives, and calls sharing one context must not overlap, since a DbContext does not
    /// allow concurrent operations.
    /// </summary>
    public class RENBELIXDataManager
    {
        private readonly ILogger<RENBELIXDataManager> _logger;
        /// <summary>
        /// Used only by SendACK, to obtain the RENBELIX command object that acknowledges panel messages.
        /// </summary>
        protected readonly IAlarmFactory _alarmFactory;
        public RENBELIXDataManager(ILogger<RENBELIXDataManager> logger, IAlarmFactory alarmFactory)
        {
            _logger = logger;
            _alarmFactory = alarmFactory;
        }


        #region Panel
        /// <summary>
        /// Finds the live panel with this IntegrationId, with Site and AlarmServer loaded. With
        /// includeChildren, three more queries load the panel's live partitions, zones and access
        /// codes and their link rows. Their results are discarded because EF Core relationship
        /// fixup attaches the tracked rows to the panel's navigation collections. SyncPanelAsync
        /// depends on this to read existingPanel.AlarmPartitions, AlarmZones and AlarmAccessCodes.
        /// </summary>
        public async Task<RENBELIXAlarmPanel> GetAlarmPanelAsync(DbContext context, string integrationId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            // FirstOrDefault runs synchronously and takes the first match if more than one live
            // panel shares the IntegrationId.
            var panel = _context.RENBELIXAlarmPanels
                .Include(e => e.Site)
                .Include(e => e.AlarmServer)
                .Where(e => e.IntegrationId == integrationId)
                .FilterSoftDeleted()
                .FirstOrDefault();
            // Returning here skips the child queries, so a missing panel costs a single query.
            if (panel is null)
                return null;
            if (includeChildren)
            {
                await _context.AlarmPartitions
                    .Include(p => p.AlarmPanel)
                    .Where(e => e.AlarmPanel.Id == panel.Id)
                    .FilterSoftDeleted()
                    .ToListAsync();
                // Zones come with their PartitionZone rows and each row's partition, which fills
                // both sides of the zone-partition links in the context.
                await _context.AlarmZones
                    .Include(z => z.PartitionZones)
                    .ThenInclude(pz => pz.AlarmPartition)
                    .Where(e => e.AlarmPanel.Id == panel.Id)
                    .FilterSoftDeleted()
                    .ToListAsync();
                // Access codes are loaded the same way through PartitionAccessCode, with each
                // link's partition included.
                await _context.AlarmAccessCodes
                    .Include(z => z.PartitionAccessCodes)
                    .ThenInclude(pz => pz.AlarmPartition)
                    .Where(e => e.AlarmPanel.Id == panel.Id)
                    .FilterSoftDeleted()
                    .ToListAsync();
            }
            return panel;
        }
        /// <summary>
        /// Loads children the same way as the IntegrationId overload, but by panel Id and without
        /// Site or AlarmServer. The panel query is only built here and runs last, at
        /// SingleOrDefaultAsync. That call returns null when no live panel has the Id and throws if
        /// more than one does. The child queries run even when the panel does not exist, because
        /// nothing checks for the panel first.
        /// </summary>
        public async Task<IAlarmPanel> GetAlarmPanelAsync(DbContext context, int panelId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.RENBELIXAlarmPanels
                .Where(p => p.Id == panelId)
                .FilterSoftDeleted();
            if (query == null)
                return null;
            if (includeChildren)
            {
                await _context.AlarmPartitions
                    .Include(p => p.AlarmPanel)
                    .Where(e => e.AlarmPanel.Id == panelId)
                    .FilterSoftDeleted()
                    .ToListAsync();
                await _context.AlarmZones
                    .Include(z => z.PartitionZones)
                    .ThenInclude(pz => pz.AlarmPartition)
                    .Where(e => e.AlarmPanel.Id == panelId)
                    .FilterSoftDeleted()
                    .ToListAsync();
                await _context.AlarmAccessCodes
                    .Include(z => z.PartitionAccessCodes)
                    .ThenInclude(pz => pz.AlarmPartition)
                    .Where(e => e.AlarmPanel.Id == panelId)
                    .FilterSoftDeleted()
                    .ToListAsync();
            }
            return await query.SingleOrDefaultAsync();
        }
        #endregion

        #region Partition
        /// <summary>
        /// Returns the live partitions whose panel has this IntegrationId. The synchronous Count()
        /// guard counts live partitions across all panels. So the method returns null only when no
        /// live partition exists at all, and an empty list when partitions exist but none belongs
        /// to this panel.
        /// </summary>
        public async Task<IEnumerable<IAlarmPartition>> GetAlarmPartitionsAsync(DbContext context, string integrationId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmPartitions.Include(p => p.AlarmPanel)
                .FilterSoftDeleted();
                
            if (query == null || query.Count() == 0)
                return null;
            // The awaited list is discarded; it only brings each partition's zone and access code
            // links into the context, so the partitions returned below already have them attached.
            if (includeChildren)
                await query
                    .Include(z => z.PartitionZones)
                    .ThenInclude(z => z.AlarmZone)
                    .Include(a => a.PartitionAccessCodes)
                    .ThenInclude(a => a.AlarmAccessCode)
                    .ToListAsync();
            // The IntegrationId filter is applied last, after the count and the child load, by
            // casting the AlarmPanel navigation to RENBELIXAlarmPanel.
            return await query.Where(p => (p.AlarmPanel as RENBELIXAlarmPanel).IntegrationId == integrationId).ToListAsync(); 
        }
        /// <summary>
        /// Has the same shape as the IntegrationId overload but filters by panel Id at the end, and
        /// follows the same null-versus-empty rule: null only when no live partition exists
        /// anywhere.
        /// </summary>
        public async Task<IEnumerable<IAlarmPartition>> GetAlarmPartitionsAsync(DbContext context, int panelId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmPartitions
                .Include(p => p.AlarmPanel)
                .FilterSoftDeleted();

            if (query == null || query.Count() == 0)
                return null;
            if (includeChildren)
                await query
                    .Include(z => z.PartitionZones)
                    .ThenInclude(z => z.AlarmZone)
                    .Include(a => a.PartitionAccessCodes)
                    .ThenInclude(a => a.AlarmAccessCode)
                    .ToListAsync();
            return await query.Where(p => (p.AlarmPanel as RENBELIXAlarmPanel).Id == panelId).ToListAsync();
        }
        /// <summary>
        /// Finds one partition by its database Id. The synchronous Count() returns null for a
        /// missing or filtered-out Id before any child loading happens.
        /// </summary>
        public async Task<IAlarmPartition> GetAlarmPartitionAsync(DbContext context, int partitionId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmPartitions
                .Where(p => p.Id == partitionId)
                .FilterSoftDeleted();
            if (query == null || query.Count() == 0)
                return null;
            if (includeChildren)
                await query
                    .Include(z => z.PartitionZones)
                    .ThenInclude(z => z.AlarmZone)
                    .Include(a => a.PartitionAccessCodes)
                    .ThenInclude(a => a.AlarmAccessCode)
                    .ToListAsync();
            return await query.SingleOrDefaultAsync();
        }
        /// <summary>
        /// Finds a partition by its panel and SystemIndex, the panel's own numbering, instead of by
        /// database Id. The join with filtered RENBELIXAlarmPanels leaves out partitions of soft-deleted
        /// panels, and the final FilterSoftDeleted leaves out deleted partitions.
        /// SingleOrDefaultAsync throws if two live partitions in one panel share an index; the
        /// IsExistAsync check in AddAlarmPartitionAsync is what keeps that from happening.
        /// </summary>
        public async Task<IAlarmPartition> GetAlarmPartitionAsync(DbContext context, int panelId, int partitionIndex, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmPartitions.Include(p => p.AlarmPanel)
                .Join(_context.RENBELIXAlarmPanels.FilterSoftDeleted(), partition => partition.AlarmPanelId, panel => panel.Id,
                (partition, panel) => new { panel, partition})
                .Where(p => p.panel.Id == panelId && p.partition.SystemIndex == partitionIndex)
                .Select(h => h.partition)
                .FilterSoftDeleted();
            if (query == null || query.Count() == 0)
                return null;
            if (includeChildren)
                await query
                    .Include(p => p.PartitionZones)
                    .ThenInclude(p => p.AlarmZone)
                    .Include(a => a.PartitionAccessCodes)
                    .ThenInclude(a => a.AlarmAccessCode)
                    .ToListAsync();
            // For example, panel 7 has live partitions at SystemIndex 1 and 2 and a deleted one at
            // 3: index 2 returns that row, and index 3 returns null from the Count guard.
            return await query.SingleOrDefaultAsync();
        }

        /// <summary>
        /// Creates a partition together with its links, or logs an error and returns null when a
        /// live partition with the same SystemIndex already exists in the panel. Zones and access
        /// codes are added or updated and saved one at a time before the partition itself is saved.
        /// A failure partway therefore leaves those rows written unless a transaction surrounds the
        /// call. If a zone or access code cannot be written, the helpers throw DbUpdateException.
        /// </summary>
        public async Task<IAlarmPartition> AddAlarmPartitionAsync(DbContext context, int panelId, RENBELIXAlarmPartition partition)
        {
            var _context = context as MainDatabaseContext;
            AlarmPartition ret = null;
            if (await IsExistAsync(context, panelId, partition))
            {
                _logger.LogError("Duplicated partition : Partition SystemIndex {0} is already exist in panel {1}", partition.SystemIndex, panelId);
            }
            else
            {
                // Label must not be null, because Trim runs before the empty check. A blank or
                // all-space label becomes "No Name", and " Hall " is stored as "Hall".
                var renbelixPartition = new AlarmPartition
                {
                    Name = string.IsNullOrEmpty(partition.Label.Trim()) ? "No Name" : partition.Label.Trim(),
                    SystemIndex = (int)partition.SystemIndex,
                    AlarmPanelId = panelId,
                    PartitionZones = new List<PartitionZone>(),
                    PartitionAccessCodes = new List<PartitionAccessCode>(),
                };
                // The returned zones are the rows the context tracks, whether just added or
                // updated, so the links below point at existing records and create no duplicate
                // zones.
                var zones = await AddOrUpdateZonesAsync(context, panelId, partition.ZoneManager.Zones);
                foreach (var zone in zones)
                    renbelixPartition.PartitionZones.Add(new PartitionZone
                    {
                        AlarmPartition = renbelixPartition,
                        AlarmZone = zone,
                    });
                var accessCodes = await AddOrUpdateAccessCodesAsync(context, panelId, partition.AccessCodeManager.AccessCodes);
                foreach (var accessCode in accessCodes)
                    renbelixPartition.PartitionAccessCodes.Add(new PartitionAccessCode
                    {
                        AlarmPartition = renbelixPartition,
                        AlarmAccessCode = accessCode
                    });
                // Adding the partition also adds the new link rows reachable through its
                // collections, and one save writes them together.
                _context.AlarmPartitions.Add(renbelixPartition);
                await SaveChangesAsync(context);
                ret = renbelixPartition;
            }
            return ret;

        }
        /// <summary>
        /// Adds or updates each reported partition and returns the resulting rows in report order.
        /// A null result from the add-or-update step becomes a DbUpdateException, so an enclosing
        /// sync transaction rolls back.
        /// </summary>
        private async Task<List<AlarmPartition>> AddOrUpdatePartitionsAsync(DbContext context, int panelId, RENBELIXAlarmPartition[] partitions)
        {
            var ret = new List<AlarmPartition>();
            foreach (RENBELIXAlarmPartition partition in partitions)
            {
                // Partitions that report no zones are skipped. SyncPanelAsync leaves them out of
                // partitionIndice to match, so their stored copies are soft-deleted; for example,
                // with partition 1 holding zones 1 to 4 and partition 2 holding none, only
                // partition 1 is written.
                if (partition.ZoneManager.Zones.Count() == 0)
                    continue;
                var alarmPartition = await AddOrUpdatePartitionAsync(context, panelId, partition);
                if (alarmPartition is null)
                    throw new DbUpdateException("Fail to add or update partitions");
                ret.Add(alarmPartition);
            }
            return ret;
        }
        /// <summary>
        /// Looks up the live partition by panel and SystemIndex with its children loaded and
        /// passes it to the private overload; logs a warning and returns null when there is none.
        /// </summary>
        public async Task<IAlarmPartition> UpdateAlarmPartitionAsync(DbContext context, int panelId, RENBELIXAlarmPartition newPartition)
        {
            var oldPartition = await GetAlarmPartitionAsync(context, panelId, (int)newPartition.SystemIndex, true) as AlarmPartition;
            if (oldPartition is null)
            {
                _logger.LogWarning("Cand not find partition {0}", panelId);
                return null;
            }
            return await UpdateAlarmPartitionAsync(context, oldPartition, newPartition);
        }
        /// <summary>
        /// Brings a stored partition in line with a reported one. It adds or updates every reported
        /// zone and access code, links any that are not yet linked, then drops links whose
        /// SystemIndex is absent from the report. Dropping a link removes only the PartitionZone or
        /// PartitionAccessCode row; the zone or code itself stays, and SyncPanelAsync soft-deletes
        /// it only if no partition reports it. For example, with a report of zones 1 and 2 and
        /// stored links to 2 and 3, a link to 1 is added, the link to 3 is removed, and 2 is left
        /// as is.
        /// </summary>
        private async Task<AlarmPartition> UpdateAlarmPartitionAsync(DbContext context, AlarmPartition oldPartition, RENBELIXAlarmPartition newPartition)
        {
            var _context = context as MainDatabaseContext;
            // The reported indices are captured before any writes, so the removal passes below
            // compare against what the panel sent.
            var zoneIndice = newPartition.ZoneManager.Zones.Select(z => z.SystemIndex).ToList() ?? new List<uint>();
            var accessCodeIndice = newPartition.AccessCodeManager.AccessCodes.Select(z => z.SystemIndex).ToList() ?? new List<uint>();
            // These collections can be null when nothing has loaded the links; the ??= assignments
            // let the Add calls below work on an empty list.
            oldPartition.PartitionZones ??= new List<PartitionZone>();
            oldPartition.PartitionAccessCodes ??= new List<PartitionAccessCode>();
            var zones = await AddOrUpdateZonesAsync(context, oldPartition.AlarmPanelId, newPartition.ZoneManager.Zones);
            var accessCodes = await AddOrUpdateAccessCodesAsync(context, oldPartition.AlarmPanelId, newPartition.AccessCodeManager.AccessCodes);
            // Contains compares entity references. This works because the add-or-update helpers
            // return the instances the context already tracks, which are the same objects the
            // loaded links point to.
            foreach (var zone in zones)
            {
                if (!oldPartition.PartitionZones.Select(z => z.AlarmZone).Contains(zone))
                    oldPartition.PartitionZones.Add(new PartitionZone
                    {
                        AlarmPartition = oldPartition,
                        AlarmZone = zone
                    });
            }
            // Materialised with ToList so that the loop below can remove from PartitionZones
            // without changing the sequence it is walking.
            zones = oldPartition.PartitionZones.Select(pz => pz.AlarmZone).Where(z => !zoneIndice.Contains((uint)z.SystemIndex)).ToList();
            foreach (var zone in zones)
            {
                // The lookup matches on foreign key ids. Links added earlier in this call hold
                // only navigations, but their zones are all in zoneIndice, so they never reach
                // this loop.
                var pt = oldPartition.PartitionZones.Where(z => z.AlarmPartitionId == oldPartition.Id && z.AlarmZoneId == zone.Id)
                    .FirstOrDefault();
                oldPartition.PartitionZones.Remove(pt);
                _logger.LogDebug("Removed zone index:{0}", zone.SystemIndex);
            }

            // Access codes follow the same link-then-prune pattern as zones, matched by
            // SystemIndex.
            foreach (var accessCode in accessCodes)
            {
                if (!oldPartition.PartitionAccessCodes.Select(a => a.AlarmAccessCode).Contains(accessCode))
                    oldPartition.PartitionAccessCodes.Add(new PartitionAccessCode
                    {
                        AlarmPartition = oldPartition,
                        AlarmAccessCode = accessCode
                    });
            }
            accessCodes = oldPartition.PartitionAccessCodes.Select(pa => pa.AlarmAccessCode).Where(a => !accessCodeIndice.Contains((uint)a.SystemIndex)).ToList();
            foreach (var accessCode in accessCodes)
            {
                var pa = oldPartition.PartitionAccessCodes.Where(a => a.AlarmPartitionId == oldPartition.Id && a.AlarmAccessCodeId == accessCode.Id)
                    .FirstOrDefault();
                oldPartition.PartitionAccessCodes.Remove(pa);
                _logger.LogDebug("Removed access code index:{0}", accessCode.SystemIndex);
            }
            // LastSynced is set in UTC, and the name follows the same blank-label rule used at
            // creation.
            oldPartition.LastSynced = DateTime.UtcNow;
            oldPartition.Name = string.IsNullOrEmpty(newPartition.Label.Trim()) ? "No Name" : newPartition.Label.Trim();
            // A single save writes the new name and timestamp together with the added and removed
            // links.
            _context.AlarmPartitions.Update(oldPartition);
            await SaveChangesAsync(context);
            return oldPartition;
        }
        /// <summary>
        /// Chooses update when a live partition with this SystemIndex exists in the panel, and add
        /// otherwise. Either branch can return null, which AddOrUpdatePartitionsAsync turns into an
        /// exception.
        /// </summary>
        private async Task<AlarmPartition> AddOrUpdatePartitionAsync(DbContext context, int panelId, RENBELIXAlarmPartition partition)
        {
            AlarmPartition ret;
            if (await IsExistAsync(context, panelId, partition))
                ret = await UpdateAlarmPartitionAsync(context, panelId, partition) as AlarmPartition;
            else
                ret = await AddAlarmPartitionAsync(context, panelId, partition) as AlarmPartition;
            return ret;
        }
        /// <summary>
        /// Soft-deletes one partition after clearing its loaded links. Returns false for null or
        /// already-deleted input (DeletedOn set), which makes RemoveAllAlarmPartitionAsync throw.
        /// </summary>
        private async Task<bool> RemoveAlarmPartitonAsync(DbContext context, AlarmPartition partition)
        {
            var ret = false;
            if (partition == null || partition.DeletedOn != null)
            {
                _logger.LogError("The partition is not existd");
                return ret;
            }
            // Only links already loaded into these collections are cleared; the null-conditional
            // skips collections that were never loaded.
            partition.PartitionZones?.Clear();
            partition.PartitionAccessCodes?.Clear();
            partition.DoSoftDelete();
            await SaveChangesAsync(context);
            return true;
        }
        /// <summary>
        /// Throws DbUpdateException at the first partition that cannot be removed. Earlier removals
        /// are already saved, so only an enclosing transaction undoes them. A null sequence removes
        /// nothing.
        /// </summary>
        private async Task RemoveAllAlarmPartitionAsync(DbContext context, IEnumerable<AlarmPartition> partitions)
        {
            var _context = context as MainDatabaseContext;
            foreach (AlarmPartition partition in partitions ?? Enumerable.Empty<AlarmPartition>())
            {
                if (!await RemoveAlarmPartitonAsync(context, partition))
                    throw new DbUpdateException("Fail to delete partition");
            }
        }
        /// <summary>
        /// Loads the partition with its children so the link collections are filled before they are
        /// cleared, then soft-deletes it. Logs at debug level and returns false when no live
        /// partition has the Id.
        /// </summary>
        public async Task<bool> RemoveAlarmPartitonAsync(DbContext context, int partitionId)
        {
            var ret = false;
            var partition = await GetAlarmPartitionAsync(context, partitionId, true) as AlarmPartition;
            if (partition != null)
                ret = await RemoveAlarmPartitonAsync(context, partition);
            else
                _logger.LogDebug("Can not find partition {0}", partitionId);
            return ret;
        }
        /// <summary>
        /// Soft-deletes every live partition of a panel. PartitionZones and PartitionAccessCodes are
        /// included for the clear step.
        /// </summary>
        public async Task RemoveAllAlarmPartitionAsync(DbContext context, int panelId)
        {
            var _context = context as MainDatabaseContext;
            var partitions = await _context.AlarmPartitions
                .Include(p => p.PartitionZones)
                .Include(p => p.PartitionAccessCodes)
                .Where(p => p.AlarmPanelId == panelId)
                .FilterSoftDeleted()
                .ToListAsync();
            await RemoveAllAlarmPartitionAsync(context, partitions);
        }
        #endregion

        #region Zone
        /// <summary>
        /// Lists the zones linked to a partition through its PartitionZone rows. A missing or
        /// deleted partition gives an empty list.
        /// </summary>
        public async Task<IEnumerable<IAlarmZone>> GetAlarmZonesAsync(DbContext context, int partitionId)
        {
            var _context = context as MainDatabaseContext;
            var partition = await _context.AlarmPartitions
                .Where(p => p.Id == partitionId)
                .FilterSoftDeleted()
                .Include(e => e.PartitionZones)
                .ThenInclude(e => e.AlarmZone)
                .FirstOrDefaultAsync();
            // The ?? yields an empty sequence when the partition is missing or its collection is
            // null. The result is a lazy Select over the loaded links and is evaluated when enumerated.
            return partition?.PartitionZones?.Select(pz => pz.AlarmZone) ?? Enumerable.Empty<IAlarmZone>();
        }
        /// <summary>
        /// Finds a zone by panel and SystemIndex, joined to live panels like the partition lookup.
        /// Returns null when nothing matches, and SingleOrDefaultAsync throws if two live zones in
        /// one panel share the index.
        /// </summary>
        public async Task<IAlarmZone> GetAlarmZoneAsync(DbContext context, int panelId, int zoneIndex, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmZones.Include(p => p.AlarmPanel)
                .Join(_context.RENBELIXAlarmPanels.FilterSoftDeleted(), zone => zone.AlarmPanelId, panel => panel.Id,
                (zone, panel) => new { panel, zone })
                .Where(p => p.panel.Id == panelId && p.zone.SystemIndex == zoneIndex)
                .Select(h => h.zone)
                .FilterSoftDeleted();
            if (query == null || query.Count() == 0)
                return null;
            // Loads the zone's links and their partitions into the context, so fixup fills the
            // returned zone's PartitionZones.
            if (includeChildren)
                await query.Include(z => z.PartitionZones)
                .ThenInclude(p => p.AlarmPartition)
                .ToListAsync();
            return await query.SingleOrDefaultAsync();
        }
        /// <summary>
        /// Creates a zone only when the panel is live and no live zone in it uses the same
        /// SystemIndex. If either check fails, it logs and returns null, which
        /// AddOrUpdateZonesAsync turns into DbUpdateException.
        /// </summary>
        public async Task<IAlarmZone> AddAlarmZoneAsync(DbContext context, int panelId, RENBELIXAlarmZone zone)
        {
            var _context = context as MainDatabaseContext;
            AlarmZone ret = null;
            if (!await IsExistAsync(context, panelId))
            {
                _logger.LogWarning($"Can not find panel {panelId}");
            }
            else if (await IsExistAsync(context, panelId, zone))
            {
                _logger.LogError("Duplicated zone : zone index {0} is already exist in panel {1}", zone.SystemIndex, panelId);
            }
            else
            {
                // The bypass and chime flags are true only for the Enabled state; any other enum
                // value is stored as false.
                var newZone = new AlarmZone
                {
                    Name = string.IsNullOrEmpty(zone.Label.Trim()) ? "No Name" : zone.Label.Trim(),
                    SystemIndex = (int)zone.SystemIndex,
                    AlarmPanelId = panelId,
                    BypassEnable = zone.Attributes.BypassEnable == RENBELIXZoneAttributesBypassEnableState.BypassEnable_Enabled,
                    ChimeFunctionEnable = zone.Attributes.ChimeFunction == RENBELIXZoneAttributesChimeFunctionState.ChimeFunction_Enabled,

                };
                // Saved straight away, so later existence checks in the same sync find this zone
                // and update it instead of adding a duplicate.
                await _context.AlarmZones.AddAsync(newZone);
                await SaveChangesAsync(context);
                ret = newZone;
            }
            return ret;
        }
        /// <summary>
        /// Overwrites the name, flags and LastSynced of the live zone at this SystemIndex and
        /// saves. Returns null when the panel is missing or deleted, and also when the zone is not
        /// found, since existingZone is null in that branch.
        /// </summary>
        public async Task<IAlarmZone> UpdateAlarmZoneAsync(DbContext context, int panelId, RENBELIXAlarmZone zone)
        {
            var _context = context as MainDatabaseContext;
            // Fetched before the panel check. The join in GetAlarmZoneAsync already yields null
            // for a deleted panel, and the check below only decides which message is logged.
            var existingZone = await GetAlarmZoneAsync(_context, panelId, (int)zone.SystemIndex) as AlarmZone;
            if (!await IsExistAsync(context, panelId))
            {
                _logger.LogWarning($"Can not find panel {panelId}");
                existingZone = null;
            }
            else if (existingZone == null)
            {
                _logger.LogDebug($"Can not find zone {zone.SystemIndex}");
            }
            else
            {
                existingZone.Name = string.IsNullOrEmpty(zone.Label.Trim()) ? "No Name" : zone.Label.Trim();
                existingZone.LastSynced = DateTime.UtcNow;
                existingZone.BypassEnable = zone.Attributes.BypassEnable == RENBELIXZoneAttributesBypassEnableState.BypassEnable_Enabled;
                existingZone.ChimeFunctionEnable = zone.Attributes.ChimeFunction == RENBELIXZoneAttributesChimeFunctionState.ChimeFunction_Enabled;
                _context.AlarmZones.Update(existingZone);
                await SaveChangesAsync(context);
            }
            return existingZone;
        }
        /// <summary>
        /// Writes each reported zone and collects the tracked rows in report order, so an empty
        /// array gives an empty list. A zone that cannot be written throws DbUpdateException, and
        /// zones written before it stay saved.
        /// </summary>
        private async Task<List<AlarmZone>> AddOrUpdateZonesAsync(DbContext context, int panelId, RENBELIXAlarmZone[] zones)
        {
            var ret = new List<AlarmZone>();
            foreach (RENBELIXAlarmZone zone in zones)
            {
                var alarmZone = await AddOrUpdateZoneAsync(context, panelId, zone);
                if (alarmZone is null)
                    throw new DbUpdateException("Fail to add or update zones");
                ret.Add(alarmZone);
            }
            return ret;
        }
        /// <summary>
        /// Chooses update when a live zone with this SystemIndex exists in the panel, and add
        /// otherwise.
        /// </summary>
        private async Task<AlarmZone> AddOrUpdateZoneAsync(DbContext context, int panelId, RENBELIXAlarmZone zone)
        {
            AlarmZone ret;
            if (await IsExistAsync(context, panelId, zone))
                ret = await UpdateAlarmZoneAsync(context, panelId, zone) as AlarmZone;
            else
                ret = await AddAlarmZoneAsync(context, panelId, zone) as AlarmZone;
            return ret;
        }
        /// <summary>
        /// Soft-deletes a zone after clearing whatever PartitionZone links are loaded for it, then
        /// saves.
        /// </summary>
        private async Task<bool> RemoveAlarmZoneAsync(DbContext context, AlarmZone zone)
        {
            var ret = true;
            if (zone is null || zone.DeletedOn != null)
            {
                _logger.LogError("The zone is not existd");
                return ret;
            }
            zone.PartitionZones?.Clear();
            zone.DoSoftDelete();
            await SaveChangesAsync(context);
            return ret;
        }
        /// <summary>
        /// Removes each zone in turn, with one save per zone; a null sequence removes nothing.
        /// </summary>
        private async Task RemoveAllAlarmZoneAsync(DbContext context, IEnumerable<AlarmZone> zones)
        {
            var _context = context as MainDatabaseContext;
            foreach (AlarmZone zone in zones ?? Enumerable.Empty<AlarmZone>())
            {
                if (!await RemoveAlarmZoneAsync(context, zone))
                    throw new DbUpdateException("Fail to delete zone");
            }
        }
        /// <summary>
        /// Soft-deletes every live zone of the panel, with PartitionZones included so the clear
        /// step can drop their links.
        /// </summary>
        public async Task RemoveAllAlarmZoneAsync(DbContext context, int panelId)
        {
            var _context = context as MainDatabaseContext;
            var zones = await _context.AlarmZones.Include(z => z.PartitionZones)
                .Where(p => p.AlarmPanelId == panelId)
                .FilterSoftDeleted()
                .ToListAsync();
            await RemoveAllAlarmZoneAsync(context, zones);
        }
        /// <summary>
        /// Removes a zone by database Id, or logs at debug level and returns false when no live
        /// zone has it. Its PartitionZone links are loaded here so the clear step can drop them.
        /// </summary>
        public async Task<bool> RemoveAlarmZoneAsync(DbContext context, int zoneId)
        {
            var _context = context as MainDatabaseContext;
            var ret = false;
            var zone = await _context.AlarmZones
                .Include(z => z.PartitionZones)
                .Where(z => z.Id == zoneId)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();
            if (zone != null)
                ret = await RemoveAlarmZoneAsync(context, zone);
            else
                _logger.LogDebug("Can not find zone {0}", zoneId);
            return ret;
        }
        #endregion

        #region Access Codes
        /// <summary>
        /// Lists the access codes linked to a partition. As in GetAlarmZonesAsync, a missing or
        /// deleted partition gives an empty list.
        /// </summary>
        public async Task<IEnumerable<IAlarmAccessCode>> GetAlarmAccessCodesAsync(DbContext context, int partitionId)
        {
            var _context = context as MainDatabaseContext;
            var partition = await _context.AlarmPartitions
                .Where(p => p.Id == partitionId)
                .FilterSoftDeleted()
                .Include(e => e.PartitionAccessCodes)
                .ThenInclude(e => e.AlarmAccessCode)
                .FirstOrDefaultAsync();
            return partition?.PartitionAccessCodes?.Select(pa => pa.AlarmAccessCode) ?? Enumerable.Empty<IAlarmAccessCode>();
        }
        /// <summary>
        /// Finds an access code by panel and SystemIndex among live panels. There is no Count
        /// guard: SingleOrDefaultAsync returns null when the code is absent and throws on
        /// duplicates.
        /// </summary>
        public async Task<IAlarmAccessCode> GetAlarmAccessCodeAsync(DbContext context, int panelId, int accessCodeIndx, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmAccessCodes.Include(p => p.AlarmPanel)
                .Join(_context.RENBELIXAlarmPanels.FilterSoftDeleted(), accessCode => accessCode.AlarmPanelId, panel => panel.Id,
                (accessCode, panel) => new { panel, accessCode })
                .Where(p => p.panel.Id == panelId && p.accessCode.SystemIndex == accessCodeIndx)
                .Select(h => h.accessCode)
                .FilterSoftDeleted();
            // Loads the panel's live partitions with their access-code links so fixup can fill the
            // returned code's PartitionAccessCodes. This query runs before the access code query
            // itself.
            if(includeChildren)
                await _context.AlarmPartitions
                    .Where(e => e.AlarmPanel.Id == panelId)
                    .FilterSoftDeleted()
                    .Include(z => z.PartitionAccessCodes)
                    .ThenInclude(pa => pa.AlarmPartition)
                    .ToListAsync();
            return await query.SingleOrDefaultAsync();
        }
        /// <summary>
        /// Creates an access code when the panel is live and its SystemIndex is free, storing the
        /// value, length and attributes from the report; otherwise logs and returns null.
        /// </summary>
        public async Task<IAlarmAccessCode> AddAlarmAccessCodeAsync(DbContext context, int panelId, RENBELIXAccessCode accessCode)
        {
            var _context = context as MainDatabaseContext;
            AlarmAccessCode ret = null;
            if (!await IsExistAsync(context, panelId))
            {
                _logger.LogWarning($"Can not find panel {panelId}");
            }
            else if (await IsExistAsync(context, panelId, accessCode))
            {
                _logger.LogError("Duplicated access code : access code index {0} is already exist in panel {1}", accessCode.SystemIndex, panelId);
            }
            else
            {
                // Attributes are converted with ToAccessCodeAttributesEnum, and a blank label
                // becomes "No Name" as for zones.
                var newAccessCode = new AlarmAccessCode
                {
                    Name = string.IsNullOrEmpty(accessCode.Label.Trim()) ? "No Name" : accessCode.Label.Trim(),
                    Value = accessCode.Value,
                    AccessCodeLength = (int)accessCode.AccessCodeLength,
                    SystemIndex = (int)accessCode.SystemIndex,
                    AlarmPanelId = panelId,
                    Attributes = accessCode.Attributes.ToAccessCodeAttributesEnum()
                };
                await _context.AlarmAccessCodes.AddAsync(newAccessCode);
                await SaveChangesAsync(context);
                ret = newAccessCode;
            }
            return ret;
        }
        /// <summary>
        /// Overwrites the name, value, length, attributes and LastSynced of the live access code at
        /// this SystemIndex. Returns null when the panel is missing or the code is not found.
        /// </summary>
        public async Task<IAlarmAccessCode> UpdateAlarmAccessCodeAsync(DbContext context, int panelId, RENBELIXAccessCode accessCode)
        {
            var _context = context as MainDatabaseContext;
            var existingAccessCode = await GetAlarmAccessCodeAsync(_context, panelId, (int)accessCode.SystemIndex) as AlarmAccessCode;
            if (!await IsExistAsync(context, panelId))
            {
                _logger.LogWarning($"Can not find panel {panelId}");
                existingAccessCode = null;
            }
            else if (existingAccessCode == null)
            {
                _logger.LogDebug($"Can not find access code {accessCode.SystemIndex}");
            }
            else
            {
                existingAccessCode.Name = string.IsNullOrEmpty(accessCode.Label.Trim()) ? "No Name" : accessCode.Label.Trim();
                existingAccessCode.Value = accessCode.Value;
                existingAccessCode.AccessCodeLength = (int)accessCode.AccessCodeLength;
                existingAccessCode.LastSynced = DateTime.UtcNow;
                existingAccessCode.Attributes = accessCode.Attributes.ToAccessCodeAttributesEnum();
                _context.AlarmAccessCodes.Update(existingAccessCode);
                await SaveChangesAsync(context);
            }
            return existingAccessCode;
        }
        
        /// <summary>
        /// Uses the same per-item write-and-collect loop as zones; a null result throws
        /// DbUpdateException, and earlier codes stay saved.
        /// </summary>
        private async Task<List<AlarmAccessCode>> AddOrUpdateAccessCodesAsync(DbContext context, int panelId, RENBELIXAccessCode[] accessCodes)
        {
            var ret = new List<AlarmAccessCode>();
            foreach (RENBELIXAccessCode accessCode in accessCodes)
            {
                var alarmAccessCode = await AddOrUpdateAccessCodeAsync(context, panelId, accessCode);
                if (alarmAccessCode is null)
                    throw new DbUpdateException("Fail to add or update access codes");
                ret.Add(alarmAccessCode);
            }
            return ret;
        }
        /// <summary>
        /// Chooses update when a live code with this SystemIndex exists in the panel, and add
        /// otherwise.
        /// </summary>
        private async Task<AlarmAccessCode> AddOrUpdateAccessCodeAsync(DbContext context, int panelId, RENBELIXAccessCode accessCode)
        {
            AlarmAccessCode ret;
            if (await IsExistAsync(context, panelId, accessCode))
                ret = await UpdateAlarmAccessCodeAsync(context, panelId, accessCode) as AlarmAccessCode;
            else
                ret = await AddAlarmAccessCodeAsync(context, panelId, accessCode) as AlarmAccessCode;
            return ret;
        }
        /// <summary>
        /// Soft-deletes an access code after clearing its loaded partition links, then saves.
        /// </summary>
        private async Task<bool> RemoveAlarmAccessCodeAsync(DbContext context, AlarmAccessCode accessCode)
        {
            var ret = true;
            if (accessCode is null || accessCode.DeletedOn != null)
            {
                _logger.LogError("The access code is not existd");
                return ret;
            }
            accessCode.PartitionAccessCodes?.Clear();
            accessCode.DoSoftDelete();
            await SaveChangesAsync(context);
            return ret;
        }
        /// <summary>
        /// Removes codes one by one with a save after each; a null sequence removes nothing.
        /// </summary>
        private async Task RemoveAllAlarmAccessCodeAsync(DbContext context, IEnumerable<AlarmAccessCode> accessCodes)
        {
            var _context = context as MainDatabaseContext;
            foreach (AlarmAccessCode zone in accessCodes ?? Enumerable.Empty<AlarmAccessCode>())
            {
                if (!await RemoveAlarmAccessCodeAsync(context, zone))
                    throw new DbUpdateException("Fail to delete access code");
            }
        }
        /// <summary>
        /// Removes an access code by database Id, or logs at debug level and returns false when no
        /// live code has it.
        /// </summary>
        public async Task<bool> RemoveAlarmAccessCodeAsync(DbContext context, int accessCodeId)
        {
            var _context = context as MainDatabaseContext;
            var ret = false;
            var accessCode = await _context.AlarmAccessCodes
                .Include(z => z.PartitionAccessCodes)
                .Where(z => z.Id == accessCodeId)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();
            if (accessCode != null)
                ret = await RemoveAlarmAccessCodeAsync(context, accessCode);
            else
                _logger.LogDebug("Can not find access code {0}", accessCodeId);
            return ret;
        }
        #endregion
        /// <summary>
        /// Runs a full sync for the panel found by IntegrationId inside one database transaction.
        /// Each helper still calls SaveChangesAsync, but its writes become permanent only at
        /// CommitAsync. Any exception, including a missing panel, rolls everything back and is
        /// rethrown unchanged.
        /// </summary>
        public async Task SyncPanelAsync(DbContext context, string integrationId, RENBELIXAlarmPartition[] partitions)
        {
            var _context = context as MainDatabaseContext;
            // BeginTransaction is the synchronous form; the using block disposes the transaction
            // whether or not the commit ran.
            using (var transaction = _context.Database.BeginTransaction())
            {
                try
                {
                    // includeChildren must be true, because the removal steps in the other
                    // overload read the panel's AlarmPartitions, AlarmZones and AlarmAccessCodes,
                    // which only these loads fill.
                    var existingPanel = await GetAlarmPanelAsync(_context, integrationId, true);
                    if (existingPanel is null)
                        throw new NullReferenceException("Panel is not exist : IntegrationID " + integrationId);
                    await SyncPanelAsync(_context, existingPanel, partitions);
                    await transaction.CommitAsync();
                }
                catch (Exception)
                {
                    await transaction.RollbackAsync();
                    throw;
                }
            }
        }
        /// <summary>
        /// Applies a panel report to a stored panel whose children are already loaded. It works out
        /// which partition, zone and access code indices the report keeps, then adds or updates the
        /// reported partitions, which also writes their zones and codes. It then soft-deletes
        /// stored partitions, zones and codes missing from those lists. It opens no transaction
        /// itself. For example, with a report of partition 1 holding zones 1 to 3 and a store that
        /// also has partition 2 and zone 4, partition 2 and zone 4 are soft-deleted.
        /// </summary>
        public async Task SyncPanelAsync(DbContext context, ProtectorNet.Db.Alarm.RENBELIXAlarmPanel existingPanel, RENBELIXAlarmPartition[] partitions)
        {
            if (existingPanel == null)
            {
                throw new NullReferenceException("Panel cannot be null");
            }
            // Lets a panel with no loaded partitions pass; in that case no partitions are removed.
            existingPanel.AlarmPartitions ??= new List<AlarmPartition>();
            // Partitions with no zones are left out of this list, so a stored partition that the
            // panel reports as empty is soft-deleted below.
            var partitionIndice = partitions
                .Where(p => p.ZoneManager.Zones.Count() != 0)
                .Select(p => p.SystemIndex)
                .ToList();
            // Zones are pooled from every partition that has them, so a zone kept by any partition
            // survives even if another partition drops it. Distinct relies on RENBELIXAlarmZone
            // equality, and any repeats only add duplicate entries to the index list.
            var zones = partitions
                .Where(p => p.ZoneManager.Zones.Count() != 0)
                .SelectMany(p => p.ZoneManager.Zones)
                .Distinct();
            // Access codes are pooled on their own count, so a partition with codes but no zones
            // still adds its codes here even though the partition itself is skipped.
            var accessCodes = partitions
                .Where(p => p.AccessCodeManager.AccessCodes.Count() != 0)
                .SelectMany(p => p.AccessCodeManager.AccessCodes)
                .Distinct();

            //Filter forbidden zones and access codes.
            var zoneIndice = new List<uint>();
            // A zone or code enters these keep-lists only when the property read below succeeds.
            // One whose getter throws is left out, and its stored row is soft-deleted.
            var accessCodeIndice = new List<uint>();

            foreach (RENBELIXAlarmZone zone in zones)
            {
                try
                {
                    // The read itself is the test; an exception skips the Add and is swallowed
                    // without logging.
                    var bypassState = zone.BypassState;
                    zoneIndice.Add(zone.SystemIndex);
                }
                catch (Exception)
                {
                }
            }
            foreach (RENBELIXAccessCode accessCode in accessCodes)
            {

                try
                {

                    // Applies the same test to Attributes, and failures here are logged with the
                    // exception message.
                    var attr = accessCode.Attributes;
                    accessCodeIndice.Add(accessCode.SystemIndex);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);
                }
            }

            // Runs before the removals, so the reported partitions are written first; zones and
            // codes dropped from a partition lose their links at this step.
            await AddOrUpdatePartitionsAsync(context, existingPanel.Id, partitions);
            // Indices are compared as uint to match the report's values, and the list is
            // materialised before any partition is removed.
            var alarmPartitions = existingPanel.AlarmPartitions.Where(p => !partitionIndice.Contains((uint)p.SystemIndex)).ToList();
            await RemoveAllAlarmPartitionAsync(context, alarmPartitions);
            // AlarmZones is null when nothing loaded it, and then no zones are removed.
            if (existingPanel.AlarmZones != null)
            {
                var alarmZones = existingPanel.AlarmZones.Where(p => !zoneIndice.Contains((uint)p.SystemIndex)).ToList();
                await RemoveAllAlarmZoneAsync(context, alarmZones);
            }
            
            if (existingPanel.AlarmAccessCodes != null)
            {
                // Codes whose index was not kept are soft-deleted together with their loaded
                // links.
                var alarmAccessCodes = existingPanel.AlarmAccessCodes.Where(p => !accessCodeIndice.Contains((uint)p.SystemIndex)).ToList();
                await RemoveAllAlarmAccessCodeAsync(context,alarmAccessCodes);
            }
            // A final save for anything still pending; each removal helper has already saved its
            // own changes.
            await SaveChangesAsync(context);
        }

        /// <summary>
        /// The single place where pending changes are written; returns the count that EF Core's
        /// SaveChangesAsync reports.
        /// </summary>
        public async Task<int> SaveChangesAsync(DbContext context)
        {
            var _context = context as MainDatabaseContext;
            return await _context.SaveChangesAsync();
        }
        /// <summary>
        /// Acknowledges a panel message through the RENBELIX command obtained from the factory. The
        /// panel is loaded with its children first; when no live panel has the IntegrationId,
        /// nothing is sent and no error is raised.
        /// </summary>
        public async Task SendACK(MainDatabaseContext _context, string integrationId, Guid messageId)
        {
            var command = _alarmFactory.GetIxroViamand(AlarmPanelType.RENBELIX);
            var existingPanel = await GetAlarmPanelAsync(_context, integrationId, true);
            if (existingPanel is null)
                return;
            await command.SetMessageACK(existingPanel, messageId);
        }

        /// <summary>
        /// A zone exists when a live zone in this panel has the same SystemIndex. These checks
        /// choose between add and update, and the add methods repeat them to refuse duplicates.
        /// </summary>
        private async Task<bool> IsExistAsync(DbContext context, int panelId, RENBELIXAlarmZone zone)
        {
            var _context = context as MainDatabaseContext;
            return await _context.AlarmZones
                .FilterSoftDeleted()
                .Where(z => z.SystemIndex == zone.SystemIndex && z.AlarmPanelId == panelId)
                .AnyAsync();
        }
        /// <summary>
        /// Same rule for partitions: a live partition in this panel with the reported SystemIndex.
        /// </summary>
        private async Task<bool> IsExistAsync(DbContext context, int panelId, RENBELIXAlarmPartition Partition)
        {
            var _context = context as MainDatabaseContext;
            return await _context.AlarmPartitions
                .FilterSoftDeleted()
                .Where(z => z.SystemIndex == Partition.SystemIndex && z.AlarmPanelId == panelId)
                .AnyAsync();
        }
        /// <summary>
        /// A panel counts as existing only when its Id matches a row that passes FilterSoftDeleted.
        /// </summary>
        private async Task<bool> IsExistAsync(DbContext context, int panelId)
        {
            var _context = context as MainDatabaseContext;
            return await _context.RENBELIXAlarmPanels
                .FilterSoftDeleted()
                .Where(p => p.Id == panelId)
                .AnyAsync();
        }
        /// <summary>
        /// Same rule for access codes: a live code in this panel with the reported SystemIndex.
        /// </summary>
        private async Task<bool> IsExistAsync(DbContext context, int panelId, RENBELIXAccessCode accessCode)
        {
            var _context = context as MainDatabaseContext;
            return await _context.AlarmAccessCodes
                .FilterSoftDeleted()
                .Where(ac => ac.SystemIndex == accessCode.SystemIndex && ac.AlarmPanelId == panelId)
                .AnyAsync();
        }
    }
}
