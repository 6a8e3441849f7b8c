/*
 * Keeps the database copy of an alarm panel's partitions, zones and access codes in step with what
 * the panel reports, using Entity Framework Core on a context that the methods cast to
 * MainDatabaseContext. Reads return entities with soft-deleted rows filtered out. When children
 * are requested, reads also preload related rows so that the tracked entities get their navigation
 * collections filled. Writes flow down from SyncPanelAsync: partitions are added or updated, each
 * partition first adds or updates its zones and access codes and then links them through join
 * entities, and finally the partitions, zones and codes the panel no longer reports are soft
 * deleted. Most write steps save at once, so the transaction opened by the integration-id overload
 * of SyncPanelAsync is what lets a failed sync undo the earlier saves. The only state held between
 * calls is the logger; all entity state lives in the caller's context.
 */
using ProtectorNet;
using ProtectorNet.Db;
using System.Linq;
using App.RENBELIXServer.SDK;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Server
{
    using ProtectorNet.Db.Alarm;

    /// <summary>
    /// Main database management for RENBELIX server
    /// </summary>
    public class RENBELIXDataManager
    {
        /// <summary>
        /// Logger for database debug
        /// </summary>
        readonly ILogger<RENBELIXDataManager> _logger;
        public RENBELIXDataManager(ILogger<RENBELIXDataManager> logger)
        {
            _logger = logger;
        }
        #region AlarmPanel
        /// <summary>
        /// Get panel information
        /// </summary>
        /// <param name="context">Database context for operation</param>
        /// <param name="includeChildren">Include children or not</param>
        public async Task<RENBELIXAlarmPanel> GetAlarmPanelAsync(DbContext context, string integrationId, bool includeChildren = false)
        {
            // The context must be a MainDatabaseContext: `as` yields null for any other type, and
            // the next member access then throws NullReferenceException. The same precondition
            // holds for every method here that casts the context this way.
            var _context = context as MainDatabaseContext;
            var query = _context.RENBELIXAlarmPanels.Include(e => e.Site).FilterSoftDeleted().Where(p => p.IntegrationId == integrationId);
            if (query == null) return null;
            // Runs the query once only to learn the panel id. SingleOrDefault throws
            // InvalidOperationException when two live panels share the integration id. It gives
            // null when none match, which skips the child loading and makes the method return
            // null.
            var panelId = query.SingleOrDefault()?.Id;
            if (includeChildren && panelId.HasValue)
            {
                // The three child queries discard their results. They make the context track this
                // panel's partitions, zones and access codes, so EF Core relationship fixup fills
                // the collections of the panel returned below. SyncPanelAsync relies on this to
                // see the panel's AlarmPartitions, AlarmZones and AlarmAccessCodes.
                await _context.AlarmPartitions.FilterSoftDeleted().Where(e => e.AlarmPanel.Id == panelId.Value).Include(p => p.AlarmPanel).ToListAsync();
                await _context.AlarmZones.FilterSoftDeleted().Where(e => e.AlarmPanel.Id == panelId.Value).Include(z => z.PartitionZones).ThenInclude(pz => pz.AlarmPartition).ToListAsync();
                await _context.AlarmAccessCodes.FilterSoftDeleted().Where(e => e.AlarmPanel.Id == panelId.Value).Include(z => z.PartitionAccessCodes).ThenInclude(pz => pz.AlarmPartition).ToListAsync();
            }

            // Queries the panel a second time. Because the context already tracks it, the same
            // instance comes back, carrying its Site and its fixed-up children.
            return await query.SingleOrDefaultAsync();
        }
        /// <summary>
        /// Get panel information
        /// </summary>
        /// <param name="context">Database context for operation</param>
        /// <param name="includeChildren">Include children or not</param>
        public async Task<IAlarmPanel> GetAlarmPanelAsync(DbContext context, int panelId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            // Unlike the integration-id overload, Site is not included. Child loading runs
            // whenever includeChildren is set, even if no panel has this id; the child queries
            // then match nothing.
            var query = _context.RENBELIXAlarmPanels.FilterSoftDeleted().Where(p => p.Id == panelId);
            if (query == null) return null;
            if (includeChildren)
            {
                await _context.AlarmPartitions.FilterSoftDeleted().Where(e => e.AlarmPanel.Id == panelId).Include(p => p.AlarmPanel).ToListAsync();
                await _context.AlarmZones.FilterSoftDeleted().Where(e => e.AlarmPanel.Id == panelId).Include(z => z.PartitionZones).ThenInclude(pz => pz.AlarmPartition).ToListAsync();
                await _context.AlarmAccessCodes.FilterSoftDeleted().Where(e => e.AlarmPanel.Id == panelId).Include(z => z.PartitionAccessCodes).ThenInclude(pz => pz.AlarmPartition).ToListAsync();
            }

            return await query.SingleOrDefaultAsync();
        }
        #endregion AlarmPanel

        #region AlarmPatition
        /// <summary>
        /// Get a list of partitions
        /// </summary>
        public async Task<IEnumerable<IAlarmPartition>> GetAlarmPartitionsAsync(DbContext context, string integrationId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmPartitions.FilterSoftDeleted().Include(p => p.AlarmPanel);
            // Count runs synchronously over the live partitions of all panels, so null comes back
            // only when the table holds none at all. If partitions exist but none belong to this
            // panel, the result is an empty list. For example, with partitions only on panel A,
            // asking for panel B returns an empty list, not null.
            if (query == null || query.Count() == 0)
                return null;
            // Preloads the links of every live partition, not only this panel's. The discarded
            // list makes the tracked partitions carry their zone and access-code links, and the
            // filtered query below returns those same instances.
            if (includeChildren)
                await query.Include(z => z.PartitionZones).ThenInclude(z => z.AlarmZone).Include(a => a.PartitionAccessCodes).ThenInclude(a => a.AlarmAccessCode).ToListAsync();

            // The cast lets the query reach IntegrationId, which exists only on the RENBELIX panel
            // type.
            return await query.Where(p => (p.AlarmPanel as RENBELIXAlarmPanel).IntegrationId == integrationId).ToListAsync();
        }
        /// <summary>
        /// Get a list of partitions
        /// </summary>
        public async Task<IEnumerable<IAlarmPartition>> GetAlarmPartitionsAsync(DbContext context, int panelId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmPartitions.FilterSoftDeleted().Include(p => p.AlarmPanel);
            // Follows the same null-versus-empty rule as the integration-id overload: null only
            // when no live partition exists anywhere.
            if (query == null || query.Count() == 0)
                return null;
            if (includeChildren)
                await query.Include(z => z.PartitionZones).ThenInclude(z => z.AlarmZone).Include(a => a.PartitionAccessCodes).ThenInclude(a => a.AlarmAccessCode).ToListAsync();

            // Matches on the panel's Id through the cast navigation rather than on the partition's
            // own AlarmPanelId column.
            return await query.Where(p => (p.AlarmPanel as RENBELIXAlarmPanel).Id == panelId).ToListAsync();
        }
        /// <summary>
        /// Get partition information
        /// </summary>
        /// <param name="context">Database context for operation</param>
        /// <param name="partitionId">Partition id</param>
        /// <param name="includeChildren">Includes its child entities</param>
        public async Task<IAlarmPartition> GetAlarmPartitionAsync(DbContext context, int partitionId, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            var query = _context.AlarmPartitions.FilterSoftDeleted().Where(p => p.Id == partitionId);
            // Returns null when no live partition has this id. The extra Count round trip happens
            // before any child loading.
            if (query == null || query.Count() == 0) return null;
            if (includeChildren)
                await query.Include(a => a.PartitionZones).ThenInclude(z => z.AlarmZone).Include(a => a.PartitionAccessCodes).ThenInclude(a => a.AlarmAccessCode).ToListAsync();
            return await query.SingleOrDefaultAsync();
        }
        /// <summary>
        /// Get partition information
        /// </summary>
        /// <param name="context">Database context for operation</param>
        /// <param name="partitionIndex">Partition index in panel </param>
        /// <param name="panelId">Panel id for surrounding object</param>
        /// <param name="includeChildren">Includes its child entities</param>
        public async Task<IAlarmPartition> GetAlarmPartitionAsync(DbContext context, int panelId, int partitionIndex, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            // Joining with live panels means a partition of a soft-deleted panel is not found,
            // even if the partition itself is live. Panel id plus SystemIndex is expected to be
            // unique; SingleOrDefaultAsync throws if two live partitions share both.
            var query = (from panel in _context.RENBELIXAlarmPanels.FilterSoftDeleted()
                         join partition in _context.AlarmPartitions.FilterSoftDeleted() on panel.Id equals partition.AlarmPanelId
                         where (panel.Id == panelId && partition.SystemIndex == partitionIndex)
                         select partition);

            if (query == null || query.Count() == 0)
                return null;
            if (includeChildren)
                await query.Include(a => a.PartitionZones).ThenInclude(z => z.AlarmZone).Include(a => a.PartitionAccessCodes).ThenInclude(a => a.AlarmAccessCode).ToListAsync();
            // Returns the tracked partition. Its link collections are filled when includeChildren
            // preloaded them.
            return await query.FilterSoftDeleted().SingleOrDefaultAsync();
        }
        /// <summary>
        /// Creates a partition together with its zone and access-code links. It returns null, after
        /// logging, when a live partition with the same SystemIndex already exists on the panel.
        /// Zones and codes are added or updated, and saved, before the partition itself is saved.
        /// Outside a transaction, a later failure therefore leaves them stored without the
        /// partition.
        /// </summary>
        public async Task<IAlarmPartition> AddAlarmPartitionAsync(DbContext context, int panelId, IPartition partition)
        {
            var _context = context as MainDatabaseContext;
            AlarmPartition ret = null;
            if (await IsExistAsync(context, panelId, partition))
            {
                _logger.LogError("Duplicated partition : Partition SystemIndex {0} is already exist in panel {1}", partition.SystemIndex, panelId);
            }
            else
            {
                // SystemIndex arrives as uint and is stored as int. The link collections start
                // empty so the loops below can add to them. A null Label makes Trim throw.
                var renbelixPartition = new AlarmPartition()
                {
                    Name = partition.Label.Trim(),
                    SystemIndex = (int)partition.SystemIndex,
                    AlarmPanelId = panelId,
                    PartitionZones = new List<PartitionZone>(),
                    PartitionAccessCodes = new List<PartitionAccessCode>()
                };
                // add or update all zones which belong to partition
                var zones = await AddOrUpdateZonesAsync(context, panelId, partition.ZoneManager.Zones);


                // Each returned zone gets a new join entity pointing at both sides. The partition
                // has no id yet, so the link is made through the navigations, and EF Core fills in
                // the keys when the partition is saved.
                foreach (var zone in zones)
                    renbelixPartition.PartitionZones.Add(new PartitionZone()
                    {
                        AlarmPartition = renbelixPartition,
                        AlarmZone = zone
                    });

                // add or update all access codes which belong to partition
                var accessCodes = await AddOrUpdateAccessCodesAsync(context, panelId, partition.AccessCodeManager.AccessCodes);

                foreach (var accessCode in accessCodes)
                    renbelixPartition.PartitionAccessCodes.Add(new PartitionAccessCode()
                    {
                        AlarmPartition = renbelixPartition,
                        AlarmAccessCode = accessCode
                    });
                // Adding the partition also adds the new join entities reachable from it, so the
                // single save below writes the partition and all of its links together.
                _context.AlarmPartitions.Add(renbelixPartition);

                await SaveChangesAsync(context);
                ret = renbelixPartition;
            }

            return ret;
        }
        public async Task<IAlarmPartition> UpdateAlarmPartitionAsync(DbContext context, int panelId, IPartition newPartition)
        {
            // Looks up the stored partition by panel and SystemIndex with its links loaded,
            // because the private overload compares and removes entries in those link collections.
            var oldPartition = await GetAlarmPartitionAsync(context, panelId, (int)newPartition.SystemIndex, true) as AlarmPartition;
            if (oldPartition == null)
            {
                // The warning logs the panel id, not the partition index.
                _logger.LogWarning("Cand not find partition {0}", panelId);
                return null;
            }
            return await UpdateAlarmPartitionAsync(context, oldPartition, newPartition);
        }
        public async Task<bool> RemoveAlarmPartitonAsync(DbContext context, int partitionId)
        {
            var ret = false;
            // Loads the partition with its children so the link collections are populated when the
            // private overload clears them.
            var partition = await GetAlarmPartitionAsync(context, partitionId, true) as AlarmPartition;
            if (partition != null)
                ret = await RemoveAlarmPartitonAsync(context, partition);
            else
                _logger.LogDebug("Can not find partition {0}", partitionId);
            return ret;
        }
        /// <summary>
        /// Clear all partitions
        /// </summary>
        public async Task RemoveAllAlarmPartitionAsync(DbContext context, int panelId)
        {
            var _context = context as MainDatabaseContext;
            // Partition-zone and partition-access-code links are included so that clearing them on
            // removal affects the loaded collections.
            var partitions = await _context.AlarmPartitions.FilterSoftDeleted().Include(p => p.PartitionZones).Include(p => p.PartitionAccessCodes).Where(p => p.AlarmPanelId == panelId).ToListAsync();


            // Stops by throwing DbUpdateException at the first partition that cannot be removed.
            // Partitions removed before it are already saved.
            await RemoveAllAlarmPartitionAsync(context, partitions);
        }
        /// <summary>
        /// Add partitions to panel but duplicated partition is updated instead of adding
        /// </summary>
        /// <param name="panelId">Panel id for updating</param>
        /// <param name="partitions">Partitions have to be added or updated</param>
        /// <returns>Partitions are added or updated</returns>
        async Task<List<AlarmPartition>> AddOrUpdatePartitionsAsync(DbContext context, int panelId, IPartition[] partitions)
        {
            // Collects the stored partition for each input partition that has at least one zone,
            // in input order. Partitions with no zones are skipped and are neither created nor
            // updated.
            var ret = new List<AlarmPartition>();
            foreach (var partition in partitions)
            {
                if (partition.ZoneManager.Zones.Count() != 0)
                {
                    var renbelixPartition = await AddOrUpdatePartitionAsync(context, panelId, partition);
                    // A null result means the add or update declined, for example a duplicate on
                    // add or a missing partition on update. It aborts the whole batch, and inside
                    // SyncPanelAsync the transaction is rolled back.
                    if (renbelixPartition == null)
                        throw new DbUpdateException("Fail to add or update partitions");
                    ret.Add(renbelixPartition);
                }
            }

            return ret;
        }
        /// <summary>
        /// Brings an existing partition in line with the panel's report. First its zones and codes
        /// are added or updated on the panel. Then links are added for any not yet linked, and
        /// removed for any whose SystemIndex the report no longer lists. Only the links go; the
        /// zones and codes stay, and SyncPanelAsync decides whether to delete them. Example: stored
        /// links to zones 1, 2 and 3 and a report of zones 2 and 4 give a new link to 4, and the
        /// links to 1 and 3 are removed.
        /// </summary>
        async Task<AlarmPartition> UpdateAlarmPartitionAsync(DbContext context, AlarmPartition oldPartition, IPartition newPartition)
        {
            var _context = context as MainDatabaseContext;
            // The reported indexes, kept as uint, form the keep-list. Stored SystemIndex values
            // are cast back to uint when compared against it.
            var zoneIndice = newPartition.ZoneManager.Zones.Select(z => z.SystemIndex).ToList() ?? new List<uint>();
            var accessCodeIndice = newPartition.AccessCodeManager.AccessCodes.Select(z => z.SystemIndex).ToList() ?? new List<uint>();
            // Guards against link collections that were never initialised, so the Add and Remove
            // calls below have a collection to work on.
            oldPartition.PartitionZones ??= new List<PartitionZone>();
            oldPartition.PartitionAccessCodes ??= new List<PartitionAccessCode>();
            // add or update all zones which belong to partition
            var zones = await AddOrUpdateZonesAsync(context, oldPartition.AlarmPanelId, newPartition.ZoneManager.Zones);
            // add or update all access codes which belong to partition
            var accessCodes = await AddOrUpdateAccessCodesAsync(context, oldPartition.AlarmPanelId, newPartition.AccessCodeManager.AccessCodes);


            // Contains compares AlarmZone objects. It relies on the context tracking one instance
            // per zone, so the zones returned by AddOrUpdateZonesAsync are the same objects the
            // loaded links point to.
            foreach (var zone in zones)
                if (!oldPartition.PartitionZones.Select(z => z.AlarmZone).Contains(zone))
                    oldPartition.PartitionZones.Add(new PartitionZone()
                    {
                        AlarmPartition = oldPartition,
                        AlarmZone = zone
                    });
            // Reuses zones to hold the linked zones whose index is missing from the report. ToList
            // builds that list before the loop below changes PartitionZones.
            zones = oldPartition.PartitionZones.Select(pz => pz.AlarmZone).Where(z => !zoneIndice.Contains((uint)z.SystemIndex)).ToList();
            foreach (var zone in zones)
            {
                // The link is found by both key values. FirstOrDefault gives null if no link
                // matches, in which case Remove has nothing to take out.
                var pt = oldPartition.PartitionZones.Where(z => z.AlarmPartitionId == oldPartition.Id && z.AlarmZoneId == zone.Id).FirstOrDefault();
                var ret = oldPartition.PartitionZones.Remove(pt);
                _logger.LogDebug("Removed zone index:{0}", zone.SystemIndex);
            }
            // Access codes follow the same add-then-prune steps as zones, keyed by the access
            // code's SystemIndex.
            foreach (var accessCode in accessCodes)
                if (!oldPartition.PartitionAccessCodes.Select(a => a.AlarmAccessCode).Contains(accessCode))
                    oldPartition.PartitionAccessCodes.Add(new PartitionAccessCode()
                    {
                        AlarmPartition = oldPartition,
                        AlarmAccessCode = accessCode
                    });
            accessCodes = oldPartition.PartitionAccessCodes.Select(pa => pa.AlarmAccessCode).Where(a => !accessCodeIndice.Contains((uint)a.SystemIndex)).ToList();
            foreach (var accessCode in accessCodes)
            {
                var pa = oldPartition.PartitionAccessCodes.Where(a => a.AlarmPartitionId == oldPartition.Id && a.AlarmAccessCodeId == accessCode.Id).FirstOrDefault();
                var ret = oldPartition.PartitionAccessCodes.Remove(pa);
                _logger.LogDebug("Removed access code index:{0}", accessCode.SystemIndex);
            }
            // LastSynced is stamped in UTC on every update, even when neither the links nor the
            // name changed.
            oldPartition.LastSynced = DateTime.UtcNow;
            oldPartition.Name = newPartition.Label.Trim();
            // Update marks the partition and the entities reachable from it for saving. The save
            // that follows writes the new name, the timestamp and the link changes.
            _context.AlarmPartitions.Update(oldPartition);
            await SaveChangesAsync(context);

            return oldPartition;
        }
        /// <summary>
        /// Chooses update or add depending on whether a live partition with the same SystemIndex
        /// exists on the panel. The called method looks the partition up again.
        /// </summary>
        async Task<AlarmPartition> AddOrUpdatePartitionAsync(DbContext context, int panelId, IPartition partition)
        {
            AlarmPartition ret;
            if (await IsExistAsync(context, panelId, partition))
                ret = await UpdateAlarmPartitionAsync(context, panelId, partition) as AlarmPartition;
            else
                ret = await AddAlarmPartitionAsync(context, panelId, partition) as AlarmPartition;

            return ret;
        }
        /// <summary>
        /// Remove partition from panel
        /// </summary>
        /// <returns> return true when success </returns>
        async Task<bool> RemoveAlarmPartitonAsync(DbContext context, AlarmPartition partition)
        {
            var ret = false;
            // Returns false for a null or already soft-deleted partition, which makes
            // RemoveAllAlarmPartitionAsync throw. Otherwise the links are cleared, the partition
            // is soft deleted rather than removed, and the change is saved at once.
            if (partition == null || partition.DeletedOn.HasValue)
            {
                _logger.LogError("The partition is not existd");
            }
            else
            {
                // Clearing affects only links that are already loaded. The callers load them,
                // through Include or includeChildren, before getting here.
                partition.PartitionZones?.Clear();
                partition.PartitionAccessCodes?.Clear();
                partition.DoSoftDelete();
                await SaveChangesAsync(context);
                ret = true;
            }

            return ret;
        }
        async Task RemoveAllAlarmPartitionAsync(DbContext context, IEnumerable<AlarmPartition> partitions)
        {
            var _context = context as MainDatabaseContext;
            // A null sequence is treated as empty, so nothing is removed.
            var dbs = partitions ?? Enumerable.Empty<AlarmPartition>();
            foreach (var partition in dbs)
            {
                if (!await RemoveAlarmPartitonAsync(context, partition))
                {
                    throw new DbUpdateException("Fail to delete partition");
                }
            }
        }
        #endregion AlarmPatition

        #region AlarmZone

        /// <summary>
        /// Retrieve alarm zones by partition id
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="partitionId">Patition id</param>
        public async Task<IEnumerable<IAlarmZone>> GetAlarmZonesAsync(DbContext context, int partitionId)
        {
            var _context = context as MainDatabaseContext;
            // Loads the partition with its links and their zones in one query. A missing or
            // deleted partition gives an empty sequence rather than null.
            var partition = await _context.AlarmPartitions.FilterSoftDeleted().Where(p => p.Id == partitionId).Include(e => e.PartitionZones).ThenInclude(e => e.AlarmZone).FirstOrDefaultAsync();
            return partition?.PartitionZones?.Select(pz => pz.AlarmZone)
                ?? Enumerable.Empty<AlarmZone>();
        }
        /// <summary>
        /// Retrieve alarm zone by zone index
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="zoneIndex">Zone index</param>
        /// <param name="panelId">Panel id for surrounding object</param>
        /// <param name="includeChildren">Include children or not</param>
        public async Task<IAlarmZone> GetAlarmZoneAsync(DbContext context, int panelId, int zoneIndex, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            // Uses the same lookup rule as partitions: panel id and SystemIndex, with both sides
            // filtered for soft deletes. SingleOrDefault throws if two live zones share them.
            var query = (from panel in _context.RENBELIXAlarmPanels.FilterSoftDeleted()
                         join zone in _context.AlarmZones.FilterSoftDeleted() on panel.Id equals zone.AlarmPanelId
                         where (panel.Id == panelId && zone.SystemIndex == zoneIndex)
                         select zone);

            if (query == null || query.Count() == 0) return null;
            // Preloads this zone's links and their partitions so the tracked zone returned next
            // carries them.
            if (includeChildren)
                await query.Include(z => z.PartitionZones).ThenInclude(z => z.AlarmPartition).ToListAsync();
            return await query.FilterSoftDeleted().SingleOrDefaultAsync();
        }
        /// <summary>
        /// Add alarm zones to specified panel
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="panelId">Panel id</param>
        /// <param name="zone">Zone information from RENBELIX panel</param>
        public async Task<IAlarmZone> AddAlarmZoneAsync(DbContext context, int panelId, IZone zone)
        {
            var _context = context as MainDatabaseContext;
            AlarmZone ret = null;
            // Returns null with a log entry in two cases: the panel is missing or soft deleted, or
            // a live zone with the same index already exists. AddOrUpdateZonesAsync turns that
            // null into a DbUpdateException.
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
                // The panel's attribute states are reduced to booleans. Only the Enable value is
                // stored as true; any other state is stored as false.
                var newZone = new AlarmZone()
                {
                    Name = zone.Label.Trim(),
                    SystemIndex = (int)zone.SystemIndex,
                    AlarmPanelId = panelId,
                    BypassEnable = zone.Attributes.BypassEnable == ZoneAttributesBypassEnableState.Enable,
                    ChimeFunctionEnable = zone.Attributes.ChimeFunction == ZoneAttributesChimeFunctionState.Enable
                };
                // AddAsync only starts tracking the zone. The save right after writes it, so it
                // has an id before any partition links to it.
                await _context.AlarmZones.AddAsync(newZone);
                await SaveChangesAsync(context);
                ret = newZone;
            }
            return ret;
        }
        /// <summary>
        /// Update information of zone
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="panelId">Panel id which zone is belonged</param>
        /// <param name="zone">Zone informarion</param>
        public async Task<IAlarmZone> UpdateAlarmZoneAsync(DbContext context, int panelId, IZone zone)
        {
            var _context = context as MainDatabaseContext;
            // The zone is looked up before the panel check. When the panel is missing, the result
            // is discarded and null is returned with a warning.
            var existingZone = await GetAlarmZoneAsync(_context, panelId, (int)zone.SystemIndex, false) as AlarmZone;
            if (!await IsExistAsync(context, panelId))
            {
                _logger.LogWarning($"Can not find panel {panelId}");
                existingZone = null;
            }
            else if (existingZone == null)
            {
                // A missing zone also returns null, but it is logged only at debug level.
                _logger.LogDebug($"Can not find zone {zone.SystemIndex}");
            }
            else
            {
                existingZone.Name = zone.Label.Trim();
                existingZone.LastSynced = DateTime.UtcNow;
                // Uses the same Enable-only mapping as AddAlarmZoneAsync, so a re-sync overwrites
                // the stored flags.
                existingZone.BypassEnable = zone.Attributes.BypassEnable == ZoneAttributesBypassEnableState.Enable;
                existingZone.ChimeFunctionEnable = zone.Attributes.ChimeFunction == ZoneAttributesChimeFunctionState.Enable;
                _context.AlarmZones.Update(existingZone);
                await SaveChangesAsync(context);

            }

            return existingZone;
        }
        /// <summary>
        /// Clear all zones
        /// </summary>
        public async Task RemoveAllAlarmZoneAsync(DbContext context, int panelId)
        {
            var _context = context as MainDatabaseContext;
            // Includes PartitionZones so that removing each zone also clears its partition links.
            var zones = await _context.AlarmZones.FilterSoftDeleted().Include(z => z.PartitionZones).Where(p => p.AlarmPanelId == panelId).ToListAsync();

            await RemoveAllAlarmZoneAsync(context, zones);
        }
        /// <summary>
        /// Remove zone
        /// </summary>
        /// <param name="context">database context</param>
        /// <param name="zoneId">Zone id</param>
        public async Task<bool> RemoveAlarmZoneAsync(DbContext context, int zoneId)
        {
            var _context = context as MainDatabaseContext;
            var ret = false;
            // Soft-deleted zones are filtered out here, so asking to remove one that is already
            // deleted logs at debug level and returns false.
            var zone = await _context.AlarmZones.FilterSoftDeleted().Include(z => z.PartitionZones).Where(z => z.Id == zoneId).FirstOrDefaultAsync();

            if (zone != null)
                ret = await RemoveAlarmZoneAsync(context, zone);
            else
                _logger.LogDebug("Can not find zone {0}", zoneId);
            return ret;
        }
        /// <summary>
        /// Add zone to partition but duplicated zones are updated istead of adding
        /// </summary>
        /// <param name="panelId">Panel id for updating</param>
        /// <param name="zones">Zones have to be added or updated</param>
        /// <returns>Zones are added or updated</returns>
        async Task<List<AlarmZone>> AddOrUpdateZonesAsync(DbContext context, int panelId, IZone[] zones)
        {
            // Adds or updates each reported zone in input order, saving each one as it goes. The
            // first null result throws DbUpdateException, and the zones handled before it stay
            // saved.
            var ret = new List<AlarmZone>();
            foreach (var zone in zones)
            {
                var alarmZone = await AddOrUpdateZoneAsync(context, panelId, zone);
                if (alarmZone == null)
                    throw new DbUpdateException("Fail to add or update zones");
                ret.Add(alarmZone);
            }

            return ret;
        }

        /// <summary>
        /// Add or update zone 
        /// </summary>
        /// <param name="panelId">Panel id for updating</param>
        /// <param name="zone">Zone have to be added or updated</param>
        /// <returns>Zone was added or updated</returns>
        async Task<AlarmZone> AddOrUpdateZoneAsync(DbContext context, int panelId, IZone zone)
        {
            AlarmZone ret;
            // Existence means a live zone with the same SystemIndex on the panel.
            // UpdateAlarmZoneAsync and AddAlarmZoneAsync repeat that lookup.
            if (await IsExistAsync(context, panelId, zone))
                ret = await UpdateAlarmZoneAsync(context, panelId, zone) as AlarmZone;
            else
                ret = await AddAlarmZoneAsync(context, panelId, zone) as AlarmZone;

            return ret;
        }
        async Task<bool> RemoveAlarmZoneAsync(DbContext context, AlarmZone zone)
        {
            // The result is true in both branches. A null or already deleted zone is only logged
            // as an error.
            var ret = true;
            if (zone == null || zone.DeletedOn.HasValue)
            {
                _logger.LogError("The zone is not existd");
            }
            else
            {
                // Clears the zone's loaded partition links before the soft delete, so no loaded
                // partition keeps the zone in its links.
                zone.PartitionZones?.Clear();
                zone.DoSoftDelete();
                await SaveChangesAsync(context);
            }

            return ret;
        }
        async Task RemoveAllAlarmZoneAsync(DbContext context, IEnumerable<AlarmZone> zones)
        {
            var _context = context as MainDatabaseContext;
            var dbs = zones ?? Enumerable.Empty<AlarmZone>();
            foreach (var zone in dbs)
            {
                // RemoveAlarmZoneAsync returns true from both of its branches, so this loop goes
                // through the whole sequence.
                if (!await RemoveAlarmZoneAsync(context, zone))
                {
                    throw new DbUpdateException("Fail to delete zone");
                }
            }
        }
        #endregion AlarmZone
        #region AlarmAccessCode

        /// <summary>
        /// Retrieve alarm access codes by partition id
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="partitionId">Partition id</param>
        public async Task<IEnumerable<IAlarmAccessCode>> GetAlarmAccessCodesAsync(DbContext context, int partitionId)
        {
            var _context = context as MainDatabaseContext;
            // Has the same shape as GetAlarmZonesAsync: one query with the links and their access
            // codes, and an empty sequence when the partition is missing or deleted.
            var partition = await _context.AlarmPartitions.FilterSoftDeleted().Where(p => p.Id == partitionId).Include(e => e.PartitionAccessCodes).ThenInclude(e => e.AlarmAccessCode).FirstOrDefaultAsync();
            return partition?.PartitionAccessCodes?.Select(pa => pa.AlarmAccessCode)
                ?? Enumerable.Empty<AlarmAccessCode>();
        }
        /// <summary>
        /// Retrieve alarm access code by access code index
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="accessCodeIndx">Access code index</param>
        /// <param name="panelId">Panel id for surrounding object</param>
        /// <param name="includeChildren">Include children or not</param>
        public async Task<IAlarmAccessCode> GetAlarmAccessCodeAsync(DbContext context, int panelId, int accessCodeIndx, bool includeChildren = false)
        {
            var _context = context as MainDatabaseContext;
            // Unlike the partition and zone lookups, there is no Count check first.
            // SingleOrDefaultAsync alone gives null when nothing matches and throws on two
            // matches.
            var query = (from panel in _context.RENBELIXAlarmPanels.FilterSoftDeleted()
                         join accessCode in _context.AlarmAccessCodes.FilterSoftDeleted() on panel.Id equals accessCode.AlarmPanelId
                         where (panel.Id == panelId && accessCode.SystemIndex == accessCodeIndx)
                         select accessCode);

            // Loads every live partition of the panel with its access-code links. This lets fixup
            // fill PartitionAccessCodes on the tracked access code returned next.
            if (includeChildren)
                await _context.AlarmPartitions.FilterSoftDeleted().Where(p => p.AlarmPanel.Id == panelId).Include(a => a.PartitionAccessCodes).ThenInclude(pa => pa.AlarmPartition).ToListAsync();
            return await query.FilterSoftDeleted().SingleOrDefaultAsync();
        }
        /// <summary>
        /// Add alarm access code to specified panel
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="panelId">Panel id</param>
        /// <param name="accessCode">Access code information from RENBELIX panel</param>
        public async Task<IAlarmAccessCode> AddAlarmAccessCodeAsync(DbContext context, int panelId, IAccessCode accessCode)
        {
            var _context = context as MainDatabaseContext;
            AlarmAccessCode ret = null;
            // Returns null, with a log entry, when the panel is missing or a live code with the
            // same index already exists.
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
                // Attributes are converted by ToAccessCodeAttributesEnum before being stored.
                // SystemIndex and AccessCodeLength are cast from uint to int.
                var newAccessCode = new AlarmAccessCode()
                {
                    Name = accessCode.Label.Trim(),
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
        /// Update information of access code
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="panelId">Panel id which access code is belonged</param>
        /// <param name="accessCode">AccessCode informarion</param>
        public async Task<IAlarmAccessCode> UpdateAlarmAccessCodeAsync(DbContext context, int panelId, IAccessCode accessCode)
        {
            var _context = context as MainDatabaseContext;
            // Looked up before the panel check, as in UpdateAlarmZoneAsync. A missing panel
            // discards the result and returns null.
            var existingAccessCode = await GetAlarmAccessCodeAsync(_context, panelId, (int)accessCode.SystemIndex, false) as AlarmAccessCode;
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
                // Each field is overwritten from the report and LastSynced is stamped in UTC,
                // whether or not anything changed.
                existingAccessCode.Name = accessCode.Label.Trim();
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
        /// Remove access code
        /// </summary>
        /// <param name="context">database context</param>
        /// <param name="accessCodeId">Access code id</param>
        public async Task<bool> RemoveAlarmAccessCodeAsync(DbContext context, int accessCodeId)
        {
            var _context = context as MainDatabaseContext;
            var ret = false;
            // Includes PartitionAccessCodes so the private overload can clear the code's partition
            // links.
            var accessCode = await _context.AlarmAccessCodes.FilterSoftDeleted().Include(z => z.PartitionAccessCodes).Where(z => z.Id == accessCodeId).FirstOrDefaultAsync();

            if (accessCode != null)
                ret = await RemoveAlarmAccessCodeAsync(context, accessCode);
            else
                _logger.LogDebug("Can not find access code {0}", accessCodeId);
            return ret;
        }
        /// <summary>
        /// Add access code to partition but duplicated access codes are updated istead of adding
        /// </summary>
        /// <param name="panelId">Panel id for updating</param>
        /// <param name="accessCodes">Access codes have to be added or updated</param>
        /// <returns>AccessCodes are added or updated</returns>
        async Task<List<AlarmAccessCode>> AddOrUpdateAccessCodesAsync(DbContext context, int panelId, IAccessCode[] accessCodes)
        {
            // Each code is saved as it is added or updated. A null result aborts with
            // DbUpdateException, and the codes handled before it stay saved.
            var ret = new List<AlarmAccessCode>();
            foreach (var accessCode in accessCodes)
            {
                var alarmAccessCode = await AddOrUpdateAccessCodeAsync(context, panelId, accessCode);
                if (alarmAccessCode == null)
                    throw new DbUpdateException("Fail to add or update access codes");
                ret.Add(alarmAccessCode);
            }

            return ret;
        }

        /// <summary>
        /// Add or update access code 
        /// </summary>
        /// <param name="panelId">Panel id for updating</param>
        /// <param name="accessCode">Access code have to be added or updated</param>
        /// <returns>Access code was added or updated</returns>
        async Task<AlarmAccessCode> AddOrUpdateAccessCodeAsync(DbContext context, int panelId, IAccessCode accessCode)
        {
            AlarmAccessCode ret;
            // Existence means a live access code with the same SystemIndex on the panel. The
            // called methods repeat that lookup.
            if (await IsExistAsync(context, panelId, accessCode))
                ret = await UpdateAlarmAccessCodeAsync(context, panelId, accessCode) as AlarmAccessCode;
            else
                ret = await AddAlarmAccessCodeAsync(context, panelId, accessCode) as AlarmAccessCode;

            return ret;
        }
        async Task<bool> RemoveAlarmAccessCodeAsync(DbContext context, AlarmAccessCode accessCode)
        {
            // As with zones, the result is true in both branches. A null or already deleted access
            // code is only logged.
            var ret = true;
            if (accessCode == null || accessCode.DeletedOn.HasValue)
            {
                _logger.LogError("The access code is not existd");
            }
            else
            {
                accessCode.PartitionAccessCodes?.Clear();
                accessCode.DoSoftDelete();
                await SaveChangesAsync(context);
            }

            return ret;
        }
        async Task RemoveAllAlarmAccessCodeAsync(DbContext context, IEnumerable<AlarmAccessCode> accessCodes)
        {
            var _context = context as MainDatabaseContext;
            var dbs = accessCodes ?? Enumerable.Empty<AlarmAccessCode>();
            // Codes are soft deleted one by one, each with its own save.
            foreach (var zone in dbs)
            {
                if (!await RemoveAlarmAccessCodeAsync(context, zone))
                {
                    throw new DbUpdateException("Fail to delete access code");
                }
            }
        }
        #endregion AlarmAccessCode

        /// <summary>
        /// Synchronize alarm panel with parameters
        /// </summary>
        /// <param name="integrationId">Integration id of alarm panel</param>
        public async Task SyncPanelAsync(DbContext context, string integrationId, IPartition[] partitions)
        {
            var _context = context as MainDatabaseContext;
            // Wraps the whole sync in one database transaction. The many SaveChangesAsync calls
            // inside become permanent only when CommitAsync runs, and any exception rolls all of
            // them back before it is rethrown.
            using (var transaction = _context.Database.BeginTransaction())
            {
                try
                {
                    // Loads the panel with includeChildren so that its partitions, zones and codes
                    // are tracked and present in its collections. The pruning in the other
                    // overload compares against those collections.
                    RENBELIXAlarmPanel panel = await GetAlarmPanelAsync(_context, integrationId, true);
                    // A missing panel is reported as a NullReferenceException, which the catch
                    // block rolls back and rethrows.
                    if (panel == null) throw new NullReferenceException("Panel is not exist : IntegrationID " + integrationId);
                    await SyncPanelAsync(_context, panel, partitions);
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
        /// Synchronize alarm panel with parameters
        /// </summary>
        /// <param name="existingPanel">Alarm panel</param>
        public async Task SyncPanelAsync(DbContext context, RENBELIXAlarmPanel existingPanel, IPartition[] partitions)
        {
            // This overload opens no transaction of its own. Unless the caller has one, each inner
            // save is committed on its own.
            if (existingPanel == null)
            {
                throw new NullReferenceException("Panel cannot be null");
            }
            // Only AlarmPartitions gets a default. AlarmZones and AlarmAccessCodes are read below
            // and must already be loaded, as the integration-id overload ensures.
            existingPanel.AlarmPartitions ??= new List<AlarmPartition>();
            // Only partitions with at least one zone count as reported. A stored partition whose
            // report has no zones is therefore soft deleted below, in line with
            // AddOrUpdatePartitionsAsync skipping such partitions.
            var partitionIndice = partitions.Where(p => p.ZoneManager.Zones.Count() != 0).Select(p => p.SystemIndex).ToList();
            var zones = partitions.Where(p => p.ZoneManager.Zones.Count() != 0).SelectMany(p => p.ZoneManager.Zones).Distinct();
            // Access codes are gathered from every partition that has codes, including partitions
            // without zones. Example: partition 1 has zones 3 and 4 and code 7, and partition 2
            // has no zones and code 8. partitionIndice is then [1], and codes 7 and 8 are both
            // kept, but only code 7 is added or updated, because partition 2 is skipped.
            var accessCodes = partitions.Where(p => p.AccessCodeManager.AccessCodes.Count() != 0).SelectMany(p => p.AccessCodeManager.AccessCodes).Distinct();
            var zoneIndice = new List<uint>();
            var accessCodeIndice = new List<uint>();

            // A zone goes on the keep-list only if reading its BypassState does not throw. A zone
            // whose state cannot be read counts as not reported, so a stored zone with only that
            // index is soft deleted below.
            foreach (var zone in zones)
            {
                try
                {
                    _ = zone.BypassState;
                    zoneIndice.Add(zone.SystemIndex);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            // Access codes pass the same test, using their Attributes property.
            foreach (var accessCode in accessCodes)
            {
                try
                {
                    _ = accessCode.Attributes;
                    accessCodeIndice.Add(accessCode.SystemIndex);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            // Adds or updates the partitions first, and with them their zones and codes, so the
            // pruning below sees the current set.
            await AddOrUpdatePartitionsAsync(context, existingPanel.Id, partitions);
            // Stored partitions whose index is not reported are soft deleted. ToList builds the
            // list before removal changes anything.
            var alarmPartitions = existingPanel.AlarmPartitions.Where(p => !partitionIndice.Contains((uint)p.SystemIndex)).ToList();
            await RemoveAllAlarmPartitionAsync(context, alarmPartitions);

            // Zones and codes are pruned across the whole panel by index, whichever partition
            // reported them. Each removal also clears that item's loaded partition links.
            var alarmZones = existingPanel.AlarmZones.Where(p => !zoneIndice.Contains((uint)p.SystemIndex)).ToList();
            await RemoveAllAlarmZoneAsync(context, alarmZones);
            var alarmAccessCodes = existingPanel.AlarmAccessCodes.Where(p => !accessCodeIndice.Contains((uint)p.SystemIndex)).ToList();
            await RemoveAllAlarmAccessCodeAsync(context, alarmAccessCodes);
            // A final save writes any change still pending after the per-item saves.
            await SaveChangesAsync(context);
        }

        /// <summary>
        /// This method is for save all changes to DB
        /// </summary>
        /// <param name="context"> Database context </param>
        public async Task<int> SaveChangesAsync(DbContext context)
        {
            var _context = context as MainDatabaseContext;

            // Returns the number of state entries written, as reported by EF Core.
            return await _context.SaveChangesAsync();
        }
        #region Private method area


        async Task<bool> IsExistAsync(DbContext context, int panelId, IZone zone)
        {
            var _context = context as MainDatabaseContext;
            // Counts only live rows: a soft-deleted zone with the same index does not count, so
            // the add path creates a fresh row beside it.
            return await _context.AlarmZones.FilterSoftDeleted().Where(z => z.SystemIndex == zone.SystemIndex && z.AlarmPanelId == panelId).AnyAsync();
        }
        async Task<bool> IsExistAsync(DbContext context, int panelId, IPartition Partition)
        {
            var _context = context as MainDatabaseContext;
            // Partition existence is keyed on panel id and SystemIndex, the same pair the lookups
            // use.
            return await _context.AlarmPartitions.FilterSoftDeleted().Where(z => z.SystemIndex == Partition.SystemIndex && z.AlarmPanelId == panelId).AnyAsync();
        }
        async Task<bool> IsExistAsync(DbContext context, int panelId)
        {
            var _context = context as MainDatabaseContext;
            // True only for a live panel, so a soft-deleted panel blocks adding or updating zones
            // and codes.
            return await _context.RENBELIXAlarmPanels.FilterSoftDeleted().Where(p => p.Id == panelId).AnyAsync();
        }
        async Task<bool> IsExistAsync(DbContext context, int panelId, IAccessCode accessCode)
        {
            var _context = context as MainDatabaseContext;
            // Access-code existence is keyed on panel id and SystemIndex over live rows, as for
            // zones.
            return await _context.AlarmAccessCodes.FilterSoftDeleted().Where(ac => ac.SystemIndex == accessCode.SystemIndex && ac.AlarmPanelId == panelId).AnyAsync();
        }
        #endregion methods area
    }
}
