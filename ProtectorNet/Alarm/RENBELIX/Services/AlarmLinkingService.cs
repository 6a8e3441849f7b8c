/*
 * Disarms the alarm partition linked to a door on a RENBELIX panel when access is granted there,
 * provided the event is recent. It loads the door and its partition from the tenant's database,
 * finds the panel that owns that partition, and checks the panel's tracked status is not
 * disconnected. It then reads or creates the partition's status and disarms only when that status
 * is not already disarmed. Any failed lookup or check returns false.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;


namespace ProtectorNet.Alarm.RENBELIX.Services;
public class AlarmLinkingService : IAlarmLinking
{
    private readonly ITenantDatabaseLocator _dbLocator;
    
    private readonly IStatusTracker _statusTracker;
    private readonly IAlarmFactory _alarmFactory;
    
    public AlarmLinkingService(ITenantDatabaseLocator dbLocator,
        IStatusTracker tracker, IAlarmFactory alarmFactory)
    {
        _dbLocator = dbLocator;
        _statusTracker = tracker;
        _alarmFactory = alarmFactory;
    }
    
    public async Task<bool> OnAccessGranted(Guid tenantId, int doorId, IPanelEvent panelEvent)
    {
        
        int alarmPartitionId = 0;
        // An event dated in the future gives a negative difference and passes this check.
        if ((DateTimeOffset.Now - panelEvent.EventDate.LocalDateTime).TotalSeconds > 10) // only valid for 10 seconds
        {
            return false;
        }
        var context = await _dbLocator.LocateDatabase(tenantId);
        
        // Only entries of type Door match, so a door id that belongs to another kind of entry
        // yields null.
        var door = context.AllDoors
            .Include(e => e.AlarmPartition)
            .Where(t => t is Door).SingleOrDefault(e => e.Id == doorId);

        if (door == null) return false;
        if (!door.AlarmPartitionId.HasValue) return false;
        alarmPartitionId = door.AlarmPartitionId.Value;

        // This throws if the partition appears under more than one RENBELIX panel.
        var alarmControlPanel = context.RENBELIXAlarmPanels
            .SingleOrDefault(e => e.AlarmPartitions.Select(p => p.Id).Contains(alarmPartitionId));
        
        if (alarmControlPanel == null) return false;

        var alarmPanelStatus =
            _statusTracker.Get(tenantId, StatusEntityCategory.AlarmPanel, alarmControlPanel.Id) as AlarmPanelStatusEntity;

        if (alarmPanelStatus == null) return false;

        if (alarmPanelStatus.Connection.Value == ConnectionStatus.Disconnected) return false;

        // The partition status child is keyed by the partition's SystemIndex, not its database id,
        // and is added to the tracker if it is missing.
        var alarmPartitionStatus = alarmPanelStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmPartition,
                (int)door.AlarmPartition.SystemIndex) as AlarmPartitionStatusEntity;

        if (alarmPartitionStatus == null) return false;

        if (alarmPartitionStatus.Armed.Value != ArmedMode.Disarmed)
        {
            var ixroViamandService =
                _alarmFactory.GetIxroViamand(AlarmPanelType.RENBELIXPowerSeries);

            await ixroViamandService.DisarmPartitionAsync(alarmControlPanel, door.AlarmPartition);
        }

        // True means a linked, connected panel was found, whether or not a disarm was sent.
        return true;
    }
}
