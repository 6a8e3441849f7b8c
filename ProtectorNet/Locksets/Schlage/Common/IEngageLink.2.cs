/*
 * Defines the top-level Engage integration: the gateway link exposed through Gateway, a Start
 * entry point, and tenant-scoped operations on panels, locks, APG entries, door control, time
 * zones and sites. The door commands PulseDoor, EngageOverrideDoor and ResumeDoor identify a door
 * by its index on a panel plus the panel's MAC address, and report their outcome as a bool.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.WebServices;

namespace ProtectorNet.Locksets.Schlage.Common
{
    public interface IEngageLink
    {
        IEngageGatewayLink Gateway { get; }
        Task Start();
        Task<bool> CheckIfPanelIsEngageGateway(Guid tenantId, uint panelId);
        /// <summary>
        /// Minutes is nullable, so a disconnect can be requested without a duration.
        /// </summary>
        Task DisconnectEngageGateway(Guid tenantId, uint panelId, int? Minutes);
        Task LockLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway);
        Task LockUnLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway);
        Task SendLockStatus(Guid tenantId, List<string> serialNumbers);
        Task UpdateEngageLocks(Guid TenantId, int deleteAll);
        Task UpdateGateway(Guid tenantId, int id);
        Task AddEngageLockAPG(Guid TenantId, int APGId, int TimeZoneId, Reader reader);
        Task DeleteEngageLockAPG(Guid TenantId, int APGId, Reader reader);
        Task<bool> PulseDoor(Guid tenantId, int IndexOnPanel, string PanelMacAddress);
        Task<bool> EngageOverrideDoor(Guid tenantId, int IndexOnPanel, string PanelMacAddress, OverrideTypes overrideType, DoorTimeZoneMode timeZoneMode);
        Task<bool> ResumeDoor(Guid tenantId, int IndexOnPanel, string PanelMacAddress);
        Task ChangeDoorTimeZone(Guid tenantId, SchlageLock door, DoorTimeZone timeZone);
        /// <summary>
        /// Takes the caller's database context as a parameter, alongside the card and door.
        /// </summary>
        Task<bool> FennoLinIfAccessDenied(Card card, MainDatabaseContext db, SchlageLock door, Guid tenantId);
        /// <summary>
        /// Both site deletion members take the site record and a session, but only this one also
        /// takes a tenant id.
        /// </summary>
        Task DeleteAllDevicesFromSite(SchlageEngageSite siteRecord, Guid tenantId, HCCustomSession session);
        Task DeleteEngageSite(SchlageEngageSite siteRecord, HCCustomSession session);
    }
}
