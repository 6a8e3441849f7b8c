/*
 * Handles the lock vendor's door work per tenant: checking whether a user time zone is a block,
 * trying to begin an update, reading a lockset's status, sending its configuration with a site
 * time zone, queuing a site time zone, updating doors and pulsing doors by string id.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Kaba;
using ProtectorNet.Kaba.DTO.Devices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Kaba;

    public interface IKabaEventServer
    {
        bool CheckIfTimezoneIsBlock(ProtectorNet.Db.UserTimeZone userTimeZone);
        KabaAPIResponse<bool> TryBeginEvoUpdate(Guid tenantId);
        Task<KabaDevice> GetDeviceStatus(Guid tenantId, EvoSaffireLockset door);
        /// <summary>
        /// Returns progress synchronously rather than a Task; the same per-tenant state is read
        /// through GetRefreshState and stopped with CancelRefreshAllDoorStatuses.
        /// </summary>
        EvoRefreshProgress StartRefreshAllDoorStatuses(Guid tenantId, IAdminSession session);
        EvoRefreshProgress GetRefreshState(Guid tenantId);
        void CancelRefreshAllDoorStatuses(Guid tenantId);
        Task<KabaAPIResponse<bool>> SendDeviceConfiguration(Guid tenantId, EvoSaffireLockset door, string siteTimeZone);
        void QueueSiteTimeZone(Guid tenantId, int siteId);
        Task CommandUpdateKabaEvoDoors(Guid tenantId, IAdminSession session);
        /// <summary>
        /// With id left null, no single door id is passed.
        /// </summary>
        Task<List<string>> UpdateKabaEvoDoors(Guid tenantId, IAdminSession session, int? id = null);
        Task PulseDoors(Guid tenantId, List<string> doors);
    }
