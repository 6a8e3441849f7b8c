/*
 * The operations of a lockset job item (LocksetIntegrationJobItem.Operation).
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public static class LocksetJobOperation
{
    public const string Create = "Create";
    public const string Update = "Update";
    public const string ForceUpdate = "ForceUpdate";
    public const string Delete = "Delete";
}
