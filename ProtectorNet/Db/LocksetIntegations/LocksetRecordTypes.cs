/*
 * String names for the kinds of record a lockset sync handles, each equal to its constant name,
 * with CredentialBatch as the grouped form of Credential.
 */
namespace ProtectorNet.Db.LocksetIntegations
{
    public static class LocksetRecordTypes
    {
        public const string FullConfig      = "FullConfig";      // full configure
        public const string Credential      = "Credential";
        public const string CredentialBatch = "CredentialBatch";
        public const string Schedule        = "Schedule";        // door timezone
        public const string Holiday         = "Holiday";
        public const string Timezone        = "Timezone";        // holiday timezone
        public const string Settings        = "Settings";        // post-fullconfigure bundle (calendars/holidays/credentials)
    }
}
