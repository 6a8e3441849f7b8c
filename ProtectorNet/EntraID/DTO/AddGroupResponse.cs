/*
 * The access privilege group linked to a directory group and the users imported with it.
 */
using System.Collections.Generic;

namespace ProtectorNet.EntraID.DTO;

public class AddGroupResponse
{
    public ProtectorNet.Db.AccessPrivilegeGroup AccessGroup { get; set; }
    public List<ProtectorNet.Db.User> Users { get; set; }
}
