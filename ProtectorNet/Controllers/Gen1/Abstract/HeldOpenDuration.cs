/*
 * Lists how long a held-open state may last, with Endless as zero.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum HeldOpenDuration
{
    Endless = 0,
    FiveSeconds,
    OneMinute,
    TenMinutes
}
