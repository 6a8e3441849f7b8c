/*
 * Three implicit values: Schedule is 0, Holiday 1 and OTR 2.
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum TimeZoneType
    {
        Schedule,
        Holiday,
        OTR,
    }
}
