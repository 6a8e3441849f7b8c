/*
 * The record types of a lock's applied-state snapshot (LocksetIntegrationSnapshot.RecordType).
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public static class LocksetSnapshotRecordType
{
    public const string Settings = "Settings";
    public const string Schedule = "Schedule";
    public const string Holiday = "Holiday";
    public const string Credential = "Credential";
    public const string Timezone = "Timezone";
}
