/*
 * Tracks how a record matches the vendor's hardware state; InSync is 0, so a new or default value
 * reads as in sync.
 */
namespace ProtectorNet.Db.LocksetIntegations
{
    public enum VendorSyncStatus
    {
        InSync,         // VendorSyncStatus, in sync with hardware state
        PendingDelete,  // VendorSyncStatus, waiting for incremental flow to confirm deletion
        DeletedOnVendor,// VendorSyncStatus, confirmed deleted from hardware (or never existed)
        OutOfSync       // VendorSyncStatus, hardware state unknown or changed externally
    }
}
