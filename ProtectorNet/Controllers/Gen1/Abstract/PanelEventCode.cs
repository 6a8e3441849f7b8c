/*
 * Byte event codes: 0 is Null, 1 Login and 2 Logout.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PanelEventCode : byte
    {
        Null = 0,
        Login = 1,
        Logout = 2
    }
}
