/*
 * Lock database update states, starting with Pending (0) as the default.
 */
namespace ProtectorNet.Db
{
    public enum SchlageLockDbUpdateState
    {
        Pending,
        InProgress,
        Complete,
        Suspended,
        CompleteUnconfirmed
    }
}
