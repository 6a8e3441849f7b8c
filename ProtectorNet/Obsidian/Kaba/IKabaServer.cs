/*
 * Calls the lock vendor's API per tenant: reading the site and its access devices, reading,
 * updating, adding and deleting a device by string id, creating and deleting credentials,
 * refreshing a mobile token, adding and removing credential permissions in bulk, and pulsing
 * doors. Every call wraps its payload in a KabaAPIResponse.
 */
using ProtectorNet.Db;
using ProtectorNet.Kaba;
using ProtectorNet.Kaba.DTO.Credentials;
using ProtectorNet.Kaba.DTO.Devices;
using ProtectorNet.Kaba.DTO.Permissions;
using ProtectorNet.Kaba.DTO.Sites;
using ProtectorNet.Kaba.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Kaba;

    public interface IKabaServer
    {
        Task<KabaAPIResponse<KabaSite>> GetSite(Guid tenantId);
        Task<KabaAPIResponse<KabaDeviceList>> GetAccessDevicesPerSite(Guid tenantId);
        Task<KabaAPIResponse<bool>> UpdateDevice(Guid tenantId, KabaDeviceConfigurationUpdate request, string deviceId);
        Task<KabaAPIResponse<bool>> DeleteDevice(Guid tenantId, string deviceId);
        /// <summary>
        /// The KabaFunctions value selects the kind of credential; the result payload is a string.
        /// </summary>
        Task<KabaAPIResponse<string>> CreateCredential(KabaFunctions credentialType, Guid tenantId, KabaCredentialRequest credentialRequest);
        Task<KabaAPIResponse<string>> RefreshMobileToken(Guid tenantId, string customId);
        Task<KabaAPIResponse<bool>> DeleteCredential(Guid tenantId, string credentialId);
        Task<KabaAPIResponse<KabaDevice>> GetAccessDevice(Guid tenantId, string deviceId);
        Task<KabaAPIResponse<AddOdysseyDeviceResponseEnum>> AddOdysseyDevice(Guid tenantId, string deviceId);
        /// <summary>
        /// The bulk permission calls return a list of KabaPermissionResult instead of a single
        /// flag.
        /// </summary>
        Task<KabaAPIResponse<List<KabaPermissionResult>>> BulkAddCredentialPermission(Guid tenantId, KabaBulkCredential kabaBulkCredential);
        Task<KabaAPIResponse<List<KabaPermissionResult>>> BulkDeleteCredentialPermissions(Guid tenantId, KabaBulkDeleteCredentials kabaBulkCredential);
        /// <summary>
        /// Takes door ids as strings, like the pulse method on IKabaEventServer.
        /// </summary>
        Task<KabaAPIResponse<bool>> BulkPulseDoors(Guid tenantId, List<string> Doors);
    }
