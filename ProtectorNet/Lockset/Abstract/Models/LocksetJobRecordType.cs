/*
 * The record types of a lockset job item (LocksetIntegrationJobItem.RecordType), as the job item factory writes them.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public static class LocksetJobRecordType
{
    public const string Settings = "Settings";
    public const string Schedule = "Schedule";
    public const string FullConfig = "FullConfig";
    public const string CredentialBatch = "CredentialBatch";
}
