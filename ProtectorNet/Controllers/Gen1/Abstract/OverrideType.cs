/*
 * Defines the four kinds of override state, and separately the three override styles Time,
 * Schedule and Resume.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum OverrideType
{
    NoOverride = 0x00,
    OverriddenUntilResume = 0x01,
    OverriddenUntilNextSchedule = 0x02,
    TimedOverride = 0x03
}

public enum OverrideTypes
{
    Time = 0,
    Schedule,
    Resume
}
