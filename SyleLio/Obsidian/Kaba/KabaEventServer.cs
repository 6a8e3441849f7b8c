/*
 * Turns update events into progress or error text for a tenant's live status feed, maps a reported
 * battery voltage to a percentage and health level on a door status, and attaches a door's camera
 * with a local timestamp to a notification. All status text goes through NotifyStatus, the only
 * caller of the realtime reporter here. The Handle methods only forward to the matching message
 * methods.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.Kaba;
using ProtectorNet.Kaba.DTO.Events;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Kaba;
public partial class KabaEventServer : IKabaEventServer, IObsidianFeature
{
    private async Task ObsidianUpdateMessage(Guid tenantId, KabaUpdateEvent message)
    {
        // Failed events skip the type switch and always send their default text flagged as an
        // error.
        if (message.IsSuccess)
        {
            switch (message.MessageType)
            {
                case KabaMessageType.UpdateAssignment:
                    // Offset plus ItemNumber plus one gives the position across all batches, so
                    // Offset 20 and ItemNumber 4 report item 25 of TotalItems.
                    await NotifyStatus(tenantId, string.Format(ByteTables.UpdateProcess_UpdateAssignments, message.Offset + message.ItemNumber + 1, message.TotalItems));
                    break;
                case KabaMessageType.DeleteAssignment:
                    await NotifyStatus(tenantId, string.Format(ByteTables.UpdateProcess_DeleteAssignments, message.Item.DeviceId, message.Offset + message.ItemNumber + 1, message.TotalItems));
                    break;
                default:
                    await NotifyStatus(tenantId, message.DefaultMessage);
                    break;
            }
        }
        else
        {
            await NotifyStatus(tenantId, message.DefaultMessage, true);
        }
    }

    public void SetBatteryStatus(DoorStatusEntity deviceStatus, string battery)
    {
        // If the text does not parse, t stays 0 and the result is 0 percent, Critical; parsing
        // uses the current culture.
        int? voltage = 0;
        double t;
        double.TryParse(battery, out t);

        // Each threshold is strict, so exactly 4.8 gives 90 and "4.1" falls past 4.05 to give 60.
        if (t > 4.8)
            voltage = 100;
        else if (t > 4.35)
            voltage = 90;
        else if (t > 4.2)
            voltage = 80;
        else if (t > 4.125)
            voltage = 70;
        else if (t > 4.05)
            voltage = 60;
        else if (t > 3.975)
            voltage = 50;
        else if (t > 3.87)
            voltage = 40;
        else if (t > 3.825)
            voltage = 30;
        else if (t > 3.79)
            voltage = 20;
        else if (t > 3.75)
            voltage = 10;
        else
            voltage = 0;

        BatteryStatus status = BatteryStatus.Unknown;
        // Percent bands map to levels as follows: 60 and above is Good, 30 to 50 is Low, 20 is
        // Bad, and 10 or 0 is Critical.
        if (voltage > 50)
            status = BatteryStatus.Normal;
        else if (voltage > 20)
            status = BatteryStatus.Low;
        else if (voltage > 10)
            status = BatteryStatus.VeryLow;
        else
            status = BatteryStatus.VeryLow;

        deviceStatus.UpdateState("BatteryPercent", voltage);
        deviceStatus.UpdateState("Battery", status);
    }

    /// <summary>
    /// The isComplete flag is never set by the callers shown here, so it always passes false.
    /// </summary>
    private async Task NotifyStatus(Guid tenantId, string message, bool isError = false, bool isComplete = false)
    {
        await _realtimeNotificationReporter.TableUpdateStatusAll(tenantId, "EvoSaffire", message, isError, isComplete);
    }

    private async Task SetCameraAssociationIfApplicableAsync(
        Guid tenantId,
        CreateNotificationContext notification,
        MainDatabaseContext db)
    {
        var doorId = notification.GetRelatedDoorId();
        // With no related door or no camera for that door, the notification is left unchanged and
        // nothing is logged.
        if (!doorId.HasValue) return;

        var cameraDevice = await _dbOperations.QueryCameraForDoor(
            db.Database.GetDbConnection(),
            doorId.Value);
        if (cameraDevice == null) return;

        try
        {
            // A failed time-zone lookup or conversion is caught below, so the notification goes
            // out without a camera instead of failing.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameraDevice.TimeZone);
            var integratorTime = TimeZoneInfo.ConvertTime(notification.UtcTime, TimeZoneInfo.Utc, tzInfo);
            // The timestamp carries millisecond precision and no offset, so it reads as the
            // camera's local time.
            notification.AddCamera(cameraDevice, integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to build camera assocation to notification");
        }
    }

    /// <summary>
    /// Turns a lock event into a notification on its lockset, with the card holder when a known
    /// credential was used and the door's camera where it has one. Returns false for an unknown
    /// device or a failure, which is logged.
    /// </summary>
    private async Task<bool> ObsidianEventMessage(Guid tenantId, KabaEventDescription eventMsg)
    {
        try
        {
            await using MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
            EvoSaffireLockset door = await db.EvoSaffireLocksets.FilterSoftDeleted()
                .Include(e => e.ParentPanel).ThenInclude(p => p.Site)
                .FirstOrDefaultAsync(e => e.KabaEvoDeviceId == eventMsg.DeviceId);
            if (door == null) return false;

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(door.ParentPanel.Site.TimeZone);
            var notification = NotificationHelpers.CreateNotification(door.ParentPanel.CustomerId, door.ParentPanel.PartitionId,
                    eventMsg.UtcTime, TimeZoneInfo.ConvertTime(eventMsg.UtcTime, TimeZoneInfo.Utc, tzInfo))
                .AddPanel(door.ParentPanel).AddDoor(door)
                .WithStateType(eventMsg.StateId).WithStateVal(eventMsg.StateVal);
            if (eventMsg.CredentialId != null)
            {
                Card card = await db.Cards.Include(c => c.User).FirstOrDefaultAsync(c => c.KabaCredentialId == eventMsg.CredentialId);
                if (card?.User != null) notification.AddUser(card.User, card);
            }

            await SetCameraAssociationIfApplicableAsync(tenantId, notification, db);
            await _notificationProcessor.Process(tenantId, notification.Finalize());
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "EvoSaffire: Unable to handle the event of device {deviceId}.", eventMsg?.DeviceId);
            return false;
        }
    }

    private async Task<bool> HandleObsidianEventMessage(Guid tenantId, KabaEventDescription eventMsg)
    {
        return await ObsidianEventMessage(tenantId, eventMsg);
    }

    private async Task HandleAllowKabaMessage(Guid tenantId)
    {
        await AllowKabaMessage(tenantId);
    }

    private async Task HandleObsidianUpdateMessage(Guid tenantId, KabaUpdateEvent message)
    {
        await ObsidianUpdateMessage(tenantId, message);
    }

    private async Task HandleObsidianPermissionEventMessage(Guid tenantId, KabaPermissionEvent permissionEvent)
    {
        await ObsidianPermissionEventMessage(tenantId, permissionEvent);
    }
}
