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
        CompleteUnconfirmed,

        // The names the lock database director uses: queued rows wait to be sent, and a row whose
        // download finished without the lock's confirming audit is skipped.
        Queued = Pending,
        Completed = Complete,
        Skipped = CompleteUnconfirmed
    }
}
