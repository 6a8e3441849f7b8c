/*
 * Byte-backed distinct bit values, although not marked [Flags].
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum LoginTriggers : byte
    {
        Success = 0x1,
        Failure = 0x2,
        Lockout = 0x4
    }
}
