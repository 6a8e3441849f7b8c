/*
 * Operation names for lockset records, stored as strings equal to their constant names,
 * ForceUpdate included.
 */
namespace ProtectorNet.Db.LocksetIntegations
{
    public static class LocksetOperations
    {
        public const string Create      = "Create";
        public const string Update      = "Update";
        public const string Delete      = "Delete";
        public const string Skip        = "Skip";
        public const string ForceUpdate = "ForceUpdate";
    }
}
