/*
 * Status strings for whole lockset jobs, each equal to its name; they share Pending, Running and
 * Failed with item statuses but have Done and Superseded instead of Success and Skip.
 */
namespace ProtectorNet.Db.LocksetIntegations
{
    public static class LocksetJobStatuses
    {
        public const string Pending     = "Pending";      // waiting to run
        public const string Running     = "Running";      // currently executing
        public const string Done        = "Done";         // all items resolved successfully
        public const string Failed      = "Failed";       // unrecoverable error
        public const string Superseded  = "Superseded";   // replaced by a newer rebuild, discarded
    }
}
