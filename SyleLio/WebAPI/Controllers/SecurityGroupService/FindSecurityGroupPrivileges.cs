/*
 * Holds privileges grouped by Db.Permissions key, each as a list of PrivilegeInfo; the empty
 * constructor leaves Privileges null until set.
 */
using System.Collections.Generic;
using ProtectorNet.WebServices.AdministratorService;

namespace ProtectorNet.WebAPI.Controllers.SecurityGroupService
{
    public class FindSecurityGroupPrivileges
    {
        public Dictionary<Db.Permissions, List<PrivilegeInfo>> Privileges { get; set; }

        public FindSecurityGroupPrivileges()
        {

        }
    }
}
