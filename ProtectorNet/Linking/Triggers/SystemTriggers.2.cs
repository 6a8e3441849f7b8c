/*
 * Four int-backed distinct bit values, not marked [Flags].
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum SystemTriggers
    {
        Timer = 0x1,
        Manual = 0x2,
        LDAPSync = 0x4,
        System = 0x8
    }
}
