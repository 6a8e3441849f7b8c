/*
 * Wi-Fi network type: Infrastructure is 0, Adhoc is 1.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum WifiNetworkType : int
    {
        Infrastructure = 0,
        Adhoc = 1,
    }
}
