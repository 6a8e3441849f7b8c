/*
 * Exposes two tenant-scoped HTTP endpoints for health settings: GET lists every setting for the
 * caller's tenant and PUT saves one setting sent in the body. Both first resolve the admin session
 * and take the tenant from it, so the tenant is never read from the request. The settings manager
 * does the storage work, and the base class constructor receives the shared tenant, linking,
 * activity and privilege services.
 */
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.HealthService
{
    public class HealthSettingsService : SydeRo
    {
        private readonly IHealthSettingsManager _settingsManager;
        public HealthSettingsService(IMultiTenantConfigurationManager mtConfigManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IHealthSettingsManager settingsManager) : base(mtConfigManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Reading needs Role_View on at least one partition, while the update below needs
        /// Role_Edit.
        /// </summary>
        [HttpGet("/api/HealthSettings")]
        [RequiresAccessToAnyPartition(Permissions.Role_View)]
        public async Task<IActionResult> QueryHealthSettings()
        {
            var session = await GetAdminSession();
            var settings = _settingsManager.GetByTenant(session.TenantId);
            // The tenant's settings are wrapped in a generic list response.
            return Ok(new GenericListResponse<IHealthSettings>(settings));
        }

        [HttpPut("/api/HealthSettings/{Type}")]
        [RequiresAccessToAnyPartition(Permissions.Role_Edit)]
        public async Task<IActionResult> UpdateHealthSetting([FromRoute] HealthIssueType type, [FromBody] HealthSettings healthIssue)
        {
            var session = await GetAdminSession();
            await _settingsManager.UpdateSettings(session.TenantId, healthIssue);
            // The response reports the body's Id cast to int and a fixed count of 1.
            return Ok(new GenericUpdateResponse((int)healthIssue.Id, 1));
        }
    }
}
