/*
 * Time-zone kinds, numbered sequentially from zero rather than as bit flags.
 */
namespace ProtectorNet.Linking.Triggers;


public enum TimeZoneType : int
{
    Schedule = 0,
    Holiday = 1,
    OTR = 2
}
