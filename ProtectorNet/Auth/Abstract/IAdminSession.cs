/*
 * Describes the signed-in administrator: identity, tenant and customer, display preferences such
 * as language, date format and 24-hour time, and a partition scope. Its query methods take no
 * tenant or administrator arguments and mirror the IPrivilegeCache methods of the same names,
 * which take both ids explicitly.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Abstract
{
  public interface IAdminSession
  {
    int AdministratorId { get; set; }
    int CustomerId { get; set; }
    bool IsSysAdmin { get; set; }
    string FullName { get; set; }
    string LastName { get; set; }
    string FirstName { get; set; }
    string UserName { get; set; }
    string Email { get; set; }
    string Language { get; set; }
    string DateFormat { get; set; }
    bool MilitaryTime { get; set; }
    IEnumerable<int> PartitionScope { get; set; }
    Guid TenantId { get; set; }


    Task<IEnumerable<int>> GetPartitions();
    Task<IEnumerable<int>> GetPartitionsWithPermission(Permissions permission);
    IEnumerable<IPrivilege> GetPrivileges();
    IEnumerable<int> GetSecurityGroups();

  }
}
