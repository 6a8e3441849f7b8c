/*
 * Links door access to RENBELIX alarm partitions by disarming a partition when access is granted at a
 * linked door. OnAccessGranted drops stale events, then loads the door and its partition, finds
 * the RENBELIX panel that owns that partition, and checks live status from the status tracker before
 * issuing any command. It returns false whenever a link, panel or status is missing, the panel is
 * disconnected or the event is too old, and returns true otherwise, whether or not a disarm was
 * sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Alarm.RENBELIX.Services
{
    public class AlarmLinkingService : IAlarmLinking
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IStatusTracker _statusTracker;
        private readonly IAlarmFactory _alarmFactory;

        public AlarmLinkingService(
            ITenantDatabaseLocator dbLocator,
            IStatusTracker tracker,
            IAlarmFactory alarmFactory)
        {
            _dbLocator = dbLocator;
            _statusTracker = tracker;
            _alarmFactory = alarmFactory;
        }

        public async Task<bool> OnAccessGranted(Guid tenantId, int doorId, ProtectorNet.Controllers.Gen1.Abstract.IPanelEvent panelEvent)
        {
            // The event time is read as local time and subtracted from now, e.g. an event stamped
            // 12 seconds ago gives 12 and is dropped, while a 3 second old one goes on; an event
            // dated in the future gives a negative gap and also goes on.
            var timeDifference = DateTimeOffset.Now - (DateTimeOffset)panelEvent.EventDate.LocalDateTime;
            if (timeDifference.TotalSeconds > 10)
            {
                // skip scenarios where panel is getting resync-ed.
                // this can block expected alarm usage activities(e.g. during peak entries).
                return false;
            }

            var alarmPartitionId = 0;
            using (var dbContext = await _dbLocator.LocateDatabase(tenantId))
            {
                // Only rows of type Door are searched, and the partition is loaded with the door
                // because its SystemIndex and the entity itself are needed later; SingleOrDefault
                // throws if more than one row matches.
                var door = dbContext.AllDoors.Include(e => e.AlarmPartition).Where(t => t is Door).SingleOrDefault(e => e.Id == doorId);
                if (door == null)
                {
                    return false;
                }
                if (!door.AlarmPartitionId.HasValue)
                {
                    return false;
                }
                alarmPartitionId = door.AlarmPartitionId.Value;
                // The panel is found as the one whose partition list holds the door's partition;
                // its AlarmServer is loaded for the disarm command, and more than one matching
                // panel makes SingleOrDefault throw.
                var panel = dbContext.RENBELIXAlarmPanels.Include(e => e.AlarmServer).SingleOrDefault(e => e.AlarmPartitions.Select(p => p.Id).Contains(alarmPartitionId));

                if (panel == null)
                {
                    return false;
                }
                var integrationId = panel.IntegrationId;
                var code = panel.MasterCode;

                // The cast yields null when the tracker holds no entry for this panel or the entry
                // is of another status type, and either case stops the link.
                var panelStatus = _statusTracker.Get(tenantId, StatusEntityCategory.AlarmPanel, panel.Id) as AlarmPanelStatusEntity;
                if (panelStatus == null)
                {
                    return false;
                }

                if (panelStatus.Connection.Value == ProtectorNet.StatusManager.Abstract.Enums.ConnectionStatus.Offline)
                {
                    return false;
                }

                // The partition's status is taken from the panel's status as a child keyed by the
                // partition's SystemIndex and the RENBELIX panel type.
                var partitionStatus = panelStatus.GetOrAddChild(_statusTracker,
                    StatusEntityCategory.AlarmPartition,
                    door.AlarmPartition.SystemIndex, AlarmPanelType.RENBELIX.ToString()) as AlarmPartitionStatusEntity;
                if (partitionStatus == null)
                {
                    return false;
                }

                // Any armed state other than NotArmed leads to a disarm; an already disarmed
                // partition sends nothing but still ends in true.
                if (partitionStatus.Armed.Value != AlarmArmState.Disarmed)
                {
                    var command = _alarmFactory.GetIxroViamand(AlarmPanelType.RENBELIX);
                    await command.DisarmPartitionAsync(panel, door.AlarmPartition);
                }
            }



            return true;
        }
    }
}
