/*
 * Caches each administrator's privileges per tenant and answers partition, security-group and
 * computed-permission queries from them. Every query and update takes both a tenant id and an
 * administrator id, so entries for the same administrator id in different tenants stay separate.
 * Two write paths exist, and they differ in how the system-admin flag is passed.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Abstract
{
  public interface IPrivilegeCache
  {
    bool CheckAdministratorActorPriviledges(Guid tenantId, int administratorId);

    Task<IEnumerable<int>> GetPartitions(Guid tenantId, int administratorId);
    Task<IEnumerable<int>> GetPartitionsWithPermission(Guid tenantId, int administratorId, Permissions permission);
    IEnumerable<IPrivilege> GetPrivileges(Guid tenantId, int administratorId);
    IEnumerable<int> GetSecurityGroups(Guid tenantId, int administratorId);
    IReadOnlyDictionary<Permissions, Abstract.PermissionDetails> GetComputedPrivileges(Guid tenantId, int administratorId);


    void AddOrUpdatePrivileges(Guid tenantId, int administratorId, bool systemAdmin, IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges);

    /// <summary>
    /// Unlike AddOrUpdatePrivileges, systemAdmin here is nullable, so a caller may pass null for
    /// it.
    /// </summary>
    void UpdatePrivileges(Guid tenantId, int administratorId, bool? systemAdmin, IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges);

    Task UpdateAdmin(Guid tenantId, int adminId);
  }
}
