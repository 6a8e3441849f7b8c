/*
 * Byte-backed flags with six bits from 0x1 to 0x20; for example, AccessDenied | APBHardViolation =
 * 0x22.
 */
namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum ReaderTriggers : byte
    {
        AccessGranted = 0x1,
        AccessDenied = 0x2,
        FirstCardIn = 0x4,
        TripleSwipe = 0x8,
        APBSoftViolation = 0x10,
        APBHardViolation = 0x20
    }
}
