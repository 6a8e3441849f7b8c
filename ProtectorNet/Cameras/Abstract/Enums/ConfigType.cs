/*
 * Which kind of configuration an add, update or delete call targets.
 */
namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum ConfigType
    {
        Server,
        Camera,
        Schedule,
        Storage,
        SIP,
        Intercom,
        Integration,
        ForwardList,
        Apartment
    }
}
