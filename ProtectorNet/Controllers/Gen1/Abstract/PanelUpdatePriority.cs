/*
 * Signed levels, so comparing the numbers ranks BelowNormal (-1) below Normal (0) and AboveNormal
 * (1).
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PanelUpdatePriority : int
    {
        Normal = 0,
        BelowNormal = -1,
        AboveNormal = 1,
    }
}
