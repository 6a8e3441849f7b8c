/*
 * Update priority with Normal 0, BelowNormal negative, AboveNormal positive.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PanelUpdatePriority
    {
        Normal = 0,
        BelowNormal = -1,
        AboveNormal = 1
    }
}
