/*
 * Two update priorities; Low is 0, so a default value is Low.
 */
namespace ProtectorNet.ByteTable
{
    public enum PanelUpdatePriority
    {
        Low,
        High
    }
}
