/*
 * Holds three intercom flags, all false by default, and Section names the "Intercoms" key.
 */
namespace ProtectorNet.Intercoms.Abstract;

public class IntercomOptions
{
    public const string Section = "Intercoms";

    public bool IgnoreAkuvoxModelCheck   { get; set; } = false;
    public bool AkuvoxBase64SIPPassword  { get; set; } = false;
    public bool UseFixedOffsetTimeZones  { get; set; } = false;
}
