/*
 * Carries only a privilege map with the same nested shape as AddSecurityGroup's, keyed by
 * Db.Permissions and then int; the constructor leaves it null.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.SecurityGroupService
{
    public class UpdateSecurityGroupPrivileges
    {
        public Dictionary<Db.Permissions, Dictionary<int, WebServices.AdministratorService.PermissionPrivilege>> Privileges { get; set; }

        public UpdateSecurityGroupPrivileges()
        {

        }
    }
}
