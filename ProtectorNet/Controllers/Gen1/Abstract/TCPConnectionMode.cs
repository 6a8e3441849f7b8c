/*
 * TCP address mode, 0 for static IP and 1 for DHCP, with labels.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using System.ComponentModel;
    public enum TCPConnectionMode : int
    {
        [Description("Static IP")]
        Static = 0,
        [Description("Automatic (DHCP)")]
        DHCP = 1,
    }
}
