/*
 * After an optional wait, grants access for an answered intercom call by pulsing a door or
 * overriding a single elevator floor relay, then records an INTERCOM_ACCESS_GRANTED notification.
 * The two Unlock overloads follow the same order: delay, hardware action, conversion to site-local
 * time, building the notification context, adding the apartment if present, finalizing, then
 * processing. The hardware acts before the event is recorded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.FeatureManagement;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.NCE;
using LinqKit;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Notifications;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.RealTime;
using ProtectorNet.Config;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    public partial class IntercomService : SydeRo
    {
        /// <summary>
        /// Door overload: the wait comes from the door association, and the door's parent panel
        /// supplies the site time zone and the partition.
        /// </summary>
        private async Task Unlock(HCCustomSession session, ICallSession callSession, Intercom intercom, Door door, IntercomDoorAssociation doorAssoc, Guid callId)
        {
            // Task.Delay takes this value as milliseconds, and zero or a negative value skips the
            // wait entirely.
            if (doorAssoc.UnlockDelay > 0)
            {
                await Task.Delay(doorAssoc.UnlockDelay);
            }

            // The pulse is addressed by tenant, so the same door object in another tenant is never
            // touched.
            _doorPulseDispatcher.Pulse(session.TenantId, door);

            // The site's time zone is looked up by its standard name, so the recorded local time
            // matches the site's clock rather than the server's.
            TimeZoneInfo siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(door.ParentPanel.Site.TimeZone);
            var nowDateTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, siteTimeZone);

            // The notification carries both a UTC and a site-local timestamp, and the call's
            // extension is stored under the ADMIN state value.
            var context = new CreateNotificationContext(
                session.CustomerId,
                door.ParentPanel.PartitionId,
                DateTime.UtcNow,
                nowDateTime)
                .WithStateType("INTERCOM_ACCESS_GRANTED")
                .WithStateVal("ADMIN", callSession.Extension)
                .AddIntercom(intercom.Id)
                .AddPanel(door.ParentPanel)
                .AddDoor(door)
                .AddAdministrator(session.AdministratorId)
                .AddCallLog(callId);

            // A call with no apartment yields a notification with no apartment link.
            if (callSession.ApartmentId.HasValue)
                context.AddApartment(callSession.ApartmentId.Value);

            var notification = context.Finalize();

            // Because this is awaited, the Unlock task finishes only after the notification has
            // been processed.
            await _notificationProcessor.Process(session.TenantId, notification);
        }

        /// <summary>
        /// Elevator overload: it follows the door version, but the hardware step is a floor relay
        /// override keyed by the panel's MAC address.
        /// </summary>
        private async Task Unlock(HCCustomSession session, ICallSession callSession, Intercom intercom, Elevator elevator, IntercomElevatorAssociation elevAssoc, Floor floor, Guid callId)
        {
            if (elevAssoc.UnlockDelay > 0)
            {
                await Task.Delay(elevAssoc.UnlockDelay);
            }

            // Expander and relay indices are flattened at eight relays per expander, so expander
            // 2, relay 3 gives (2-1)*8+3 = 11.
            _webLink.OverrideFloors(
                session.TenantId,
                new Dictionary<string, List<int>>
                {
                    { elevator.ParentPanel.PanelMacAddress, new List<int>() { ((floor.ExpanderIndex - 1) * 8) + floor.RelayIndex } }
                },
                ProtectorNet.Controllers.Gen1.Abstract.FloorTimeZoneMode.Unlock,
                OverrideTypes.Time,
                1
                );

            TimeZoneInfo siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(elevator.ParentPanel.Site.TimeZone);
            var nowDateTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, siteTimeZone);

            // AddFloor takes both the elevator and the floor, so the event identifies which car
            // the floor belongs to.
            var context = new CreateNotificationContext(
                session.CustomerId,
                elevator.ParentPanel.PartitionId,
                DateTime.UtcNow,
                nowDateTime)
                .WithStateType("INTERCOM_ACCESS_GRANTED")
                .WithStateVal("ADMIN", callSession.Extension)
                .AddIntercom(intercom.Id)
                .AddPanel(elevator.ParentPanel)
                .AddFloor(elevator, floor)
                .AddAdministrator(session.AdministratorId)
                .AddCallLog(callId);

            if (callSession.ApartmentId.HasValue)
                context.AddApartment(callSession.ApartmentId.Value);

            var notification = context.Finalize();

            await _notificationProcessor.Process(session.TenantId, notification);
        }
    }
}
