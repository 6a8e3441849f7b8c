/*
 * Declares the top-level entry points for the lock integration: starting it, exposing the gateway
 * link, lock-link notifications, lock and gateway updates, and driving doors. Its using brings
 * IEngageGatewayLink in from the ProtectorNet.Lockset namespace, which differs from this one's
 * Locksets.
 */
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Locksets.Schlage.Common
{
    public interface IEngageLink
    {
        public IEngageGatewayLink Gateway { get; }

        public void ConnectionEnded();

        public Task Start();

        public Task<bool> CheckIfPanelIsEngageGateway(Guid tenantId, uint  panelId);

        /// <summary>
        /// Minutes is nullable, so a caller can disconnect without giving a duration.
        /// </summary>
        public Task DisconnectEngageGateway(Guid tenantId, uint panelId, int? Minutes);

        Task LockLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway);

        Task LockUnLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway);
        Task SendLockStatus(Guid tenantId, List<string> serialNumbers);

        Task UpdateEngageLocks(Guid TenantId, int deleteAll);

        Task UpdateGateway(Guid tenantId, int id);

        Task AddEngageLockAPG(Guid TenantId, int APGId, int TimeZoneId, Reader reader);
        Task DeleteEngageLockAPG(Guid TenantId, int APGId, Reader reader);

        /// <summary>
        /// These door calls return a bool and find the door by its index on the panel together with
        /// the panel MAC address.
        /// </summary>
        Task<bool> PulseDoor(Guid tenantId, int IndexOnPanel, string PanelMacAddress);

        Task<bool> EngageOverrideDoor(Guid tenantId, int IndexOnPanel, string PanelMacAddress, Controllers.Gen1.Abstract.OverrideTypes overrideType, Controllers.Gen1.Abstract.DoorTimeZoneMode timeZoneMode);

        Task<bool> ResumeDoor(Guid tenantId, int IndexOnPanel, string PanelMacAddress);

        Task ChangeDoorTimeZone(Guid tenantId, SchlageLock door, DoorTimeZone timeZone);

        Task<bool> FennoLinIfAccessDenied(Card card, MainDatabaseContext db, SchlageLock door, Guid tenantId);

        Task DeleteAllDevicesFromSite(SchlageEngageSite siteRecord, Guid tenantId, HCCustomSession session);

        Task DeleteEngageSite(SchlageEngageSite siteRecord, HCCustomSession session);

        /// <summary>
        /// Keyed by int, with one DatabaseUpdateResponse per entry, the same type that
        /// QueueDatabaseUpdate returns for a single lockset.
        /// </summary>
        Task<Dictionary<int, DatabaseUpdateResponse>> UpdateLocksetsDatabase(Guid tenantId, SchlageGateway gateway);
    }
}
