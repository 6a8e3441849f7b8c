/*
 * Two panel run modes, implicitly numbered: Regular 0, Debug 1.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PanelRunMode
    {
        Regular,
        Debug
    }
}
