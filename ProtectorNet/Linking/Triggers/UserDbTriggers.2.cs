/*
 * Four distinct bit values from 0x1 to 0x8, not marked [Flags].
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum UserDbTriggers
    {
        Added = 0x1,
        Updated = 0x2,
        Deleted = 0x4,
        AreaChanged = 0x8
    }
}
