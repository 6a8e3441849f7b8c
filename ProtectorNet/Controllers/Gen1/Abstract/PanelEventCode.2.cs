/*
 * Byte event codes; Logout follows Login implicitly, so it equals 2.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PanelEventCode : byte
    {
        Null = 0x00,
        Login = 1,
        Logout
    }
}
