/*
 * Exposes the current administrator's tenant health settings over HTTP: a GET returns all settings
 * for the tenant and a PUT saves one setting. Both resolve the tenant from the admin session
 * first, so the tenant always comes from the session and never from the request, and each endpoint
 * is gated by its own view or manage permission.
 */
using System;
using System.Threading.Tasks;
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

namespace ProtectorNet.WebAPI.Controllers.HealthService;

public class HealthSettingsService : SydeRo
{
  private readonly IHealthSettingsManager _settingsManager;
  public HealthSettingsService(IMultiTenantConfigurationManager mtConfigManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IHealthSettingsManager settingsManager) 
        : base(mtConfigManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
  {
    _settingsManager = settingsManager;
  }

  [HttpGet("/api/HealthSettings")]
  [RequiresAccessToAnyPartition(Permissions.View_Health_Settings)]
  public async Task<IActionResult> QueryHealthSettings()
  {
    var session = await GetAdminSession();
    // Settings come back without awaiting and are wrapped whole in a list response.
    var settings = _settingsManager.GetByTenant(session.TenantId);

    return Ok(new GenericListResponse<IHealthSettings>(settings));
  }

  [HttpPut("/api/HealthSettings/{type}")]
  [RequiresAccessToAnyPartition(Permissions.Edit_Health_Settings)]
  public async Task<IActionResult> UpdateHealthSetting([FromRoute] HealthIssueType type, [FromBody] HealthSettings healthIssue)
  {
    var session = await GetAdminSession();
    await _settingsManager.UpdateSettings(session.TenantId, healthIssue);

    // The response carries the Id from the request body, cast to int.
    return Ok(new GenericUpdateResponse { Id = (int)healthIssue.Id });
  }

}
