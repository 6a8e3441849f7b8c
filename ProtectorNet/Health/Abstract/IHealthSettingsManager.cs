/*
 * Per-tenant health settings keyed by issue type: load a tenant, list or look up its settings, or
 * replace one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Abstract;

public interface IHealthSettingsManager
{
    bool TryGetSettings(Guid tenantId, HealthIssueType type, out IHealthSettings settings);

    IEnumerable<IHealthSettings> GetByTenant(Guid tenantId);

    Task LoadTenant(Guid tenantId);

    Task UpdateSettings(Guid tenantId, IHealthSettings newSettings);
}
