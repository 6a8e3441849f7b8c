/*
 * An authorize attribute that stores its Permissions value inside Policy as "Permission" followed
 * by the enum name, and gets it back by stripping that prefix.
 */
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Db;
using System;

namespace ProtectorNet.WebServices;

[AttributeUsage(AttributeTargets.Method)]
public class RequiresAccessToAnyPartitionAttribute : AuthorizeAttribute
{
    private const string POLICY_PREFIX = "Permission";

    public RequiresAccessToAnyPartitionAttribute(Permissions permission)
    {
        Permission = permission;
    }
    public Permissions Permission
    {
        get
        {
            // Example: if Permission is set to X, Policy becomes "PermissionX". Reading strips the
            // 10-character prefix and parses "X". If parsing fails, the getter returns None.
            if (Enum.TryParse<Permissions>(Policy.Substring(POLICY_PREFIX.Length), out var result))
                return result;
            return Permissions.None;
        }
        set => Policy = $"{POLICY_PREFIX}{value}";
    }
}
