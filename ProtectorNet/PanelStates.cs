/*
 * Lists the connection states a panel can be in, with Unknown first so it is the default.
 */
namespace ProtectorNet
{
    public enum PanelStates
    {
        Unknown,
        Offline,
        Online,
        UpdatingFirmware
    }
}
