/*
 * Update stages in pipeline order; Idle is 0 and therefore the default.
 */
namespace ProtectorNet.ByteTable
{
    public enum PanelUpdateState
    {
        Idle,
        GeneratingTables,
        ProcessingTables,
        SendingTables,
        Cancelled
    }
}
