/*
 * An authorization requirement holding one Permissions value, fixed at construction, for an
 * authorization handler to check.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebServices;

public class RequiresAccessToAnyPartitionRequirement : IAuthorizationRequirement
{
    public RequiresAccessToAnyPartitionRequirement(Permissions permission)
    {
        Permission = permission;
    }
    public Permissions Permission { get; }
}
