/*
 * Decides which firmware a panel is updated with, from its MAC address, the device type it reports
 * and the file format in use. Resolve asks Find for the override configured under that MAC. It
 * accepts the override either as a device type name or as a bare firmware file name, and only when
 * everything it names is in the panel's family. Every other outcome keeps the default type and
 * records the reason in the returned FirmwareTarget. The family comes from the board when one is
 * given, otherwise from the default type, through the two GetFamily mappings.
 */
using System;
using System.IO;
using System.Linq;
using ProtectorNet.CommonActors;
using Microsoft.Extensions.Configuration;

namespace ProtectorNet.Controllers.Gen1.Firmware;

/// <summary>
/// Lets a panel be updated with a firmware other than the one matching what it identifies itself as,
/// by an override configured for its MAC address. An override is accepted only among firmware of the
/// panel's own family; one that names a firmware of the other family is reported as refused rather
/// than applied.
/// </summary>
public class FirmwareOverrides
{
    /// <summary>
    /// Configuration whose keys are MAC addresses in any notation and whose values are overrides;
    /// only Find reads it.
    /// </summary>
    private readonly Microsoft.Extensions.Configuration.IConfiguration _overrides;

    /// <summary>
    /// Whether per-panel firmware overrides are in effect at all.
    /// </summary>
    public static bool IsSupported => false;

    public FirmwareOverrides(Microsoft.Extensions.Configuration.IConfiguration overrides)
    {
        _overrides = overrides;
    }

    /// <summary>
    /// Which family a firmware type belongs to, or none for a type of neither family.
    /// </summary>
    public static FirmwareFamily GetFamily(FirmwareDeviceType type) => type switch
    {
        FirmwareDeviceType.ODM or FirmwareDeviceType.ODM_WIFI or FirmwareDeviceType.TDM or
        FirmwareDeviceType.APERIO2 or FirmwareDeviceType.APERIO4 or FirmwareDeviceType.APERIO8 or
        FirmwareDeviceType.ELEVATOR64 or FirmwareDeviceType.IO64 => FirmwareFamily.ODM,
        FirmwareDeviceType.PRSMaster or FirmwareDeviceType.PRSMasterOSDP => FirmwareFamily.PRS,
        _ => FirmwareFamily.None,
    };

    /// <summary>
    /// The family of the boot loader a panel reports of itself. Updater variants share the family of
    /// their boot loader.
    /// </summary>
    public static FirmwareFamily GetFamily(BootLoaderType bootLoader) => bootLoader switch
    {
        BootLoaderType.ODM_BOOT_UPDATER or BootLoaderType.ODM => FirmwareFamily.ODM,
        BootLoaderType.PRS_BOOT_UPDATER or BootLoaderType.PRS => FirmwareFamily.PRS,
        _ => FirmwareFamily.None,
    };

    /// <summary>
    /// Decides what a panel is updated with.
    /// </summary>
    public FirmwareTarget Resolve(string macAddress, FirmwareDeviceType defaultType, FirmwareFileFormat format,
        FirmwareFamily? boardFamily = null)
    {
        (string value, bool ambiguous) = Find(macAddress);

        // No override: the default type with nothing recorded, so IsOverridden is false.
        if (value is null)
            return new FirmwareTarget(defaultType);

        // Here value is the comma-joined list of the distinct overrides found, kept so they can be
        // reported.
        if (ambiguous)
            return new FirmwareTarget(defaultType, error: FirmwareOverrideError.Ambiguous, @override: value);

        // A board family passed in wins over the one implied by the default type. If the family is
        // None, every device-type override is refused as OtherFamily.
        var family = boardFamily ?? GetFamily(defaultType);
        // Matches the value against the enum names ignoring case, so 'prb5' resolves to PRB5.
        var raw = Enum.GetNames(typeof(FirmwareDeviceType))
                      .FirstOrDefault(a => string.Equals(a, value, StringComparison.OrdinalIgnoreCase));

        if (raw is not null)
        {
            var type = Enum.Parse<FirmwareDeviceType>(raw);

            return IsSameFamily(type, family)
                ? new FirmwareTarget(type, @override: value)
                : new FirmwareTarget(defaultType, error: FirmwareOverrideError.OtherFamily, @override: value);
        }

        // Every format other than Hex expects a .prbin file.
        var extension = format == FirmwareFileFormat.Hex ? ".hex" : ".prbin";

        // Rejects anything containing a slash or backslash, anything that is not equal to its own
        // file name, and anything with the wrong extension; for example, 'sub/a.hex' fails.
        if (value.IndexOfAny(new[] { '/', '\\' }) >= 0 || value != Path.GetFileName(value) ||
            !value.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
        {
            return new FirmwareTarget(defaultType, error: FirmwareOverrideError.InvalidFile, @override: value);
        }

        // Collects the device types whose own firmware file has this name. A name used by a type
        // of the other family is refused, while a name that no type uses is accepted as it is.
        var carried = Enum.GetValues<FirmwareDeviceType>()
                          .Where(a => string.Equals(FirmwareStore.GetFileName(a, format), value,
                              StringComparison.OrdinalIgnoreCase))
                          .ToList();

        if (carried.Any(a => !IsSameFamily(a, family)))
            return new FirmwareTarget(defaultType, error: FirmwareOverrideError.OtherFamily, @override: value);

        // Type stays the default; FileName tells the caller to load this file in place of that
        // type's own.
        return new FirmwareTarget(defaultType, fileName: value, @override: value);
    }

    /// <summary>
    /// Finds the override for a MAC address. More than one distinct override for it is reported as
    /// ambiguous.
    /// </summary>
    private (string Value, bool Ambiguous) Find(string macAddress)
    {
        var mac = NormalizeMac(macAddress);

        // While IsSupported is false, no configuration is read and every panel gets no override.
        if (!IsSupported || mac is null)
            return (null, false);

        // AsEnumerable(true) yields keys relative to the section passed in. Every key whose MAC
        // normalises to the same value is gathered, so 'aa:bb:cc:dd:ee:ff' and 'AABB.CCDD.EEFF'
        // both match. Values are trimmed and compared ignoring case, so 'PRB5' and ' prb5 ' count
        // as one override.
        var values = _overrides.AsEnumerable(true)
                               .Where(a => !string.IsNullOrWhiteSpace(a.Value) && NormalizeMac(a.Key) == mac)
                               .Select(a => a.Value.Trim())
                               .Distinct(StringComparer.OrdinalIgnoreCase)
                               .ToList();

        return values.Count switch
        {
            0 => (null, false),
            1 => (values[0], false),
            _ => (string.Join(", ", values), true),
        };
    }

    /// <summary>
    /// None never matches, so when the family cannot be told, every type is refused.
    /// </summary>
    private static bool IsSameFamily(FirmwareDeviceType type, FirmwareFamily family)
        => family != FirmwareFamily.None && GetFamily(type) == family;

    /// <summary>
    /// A MAC address written with colons, dashes, dots or any other separators at all, in either case.
    /// </summary>
    private static string NormalizeMac(string macAddress)
    {
        if (string.IsNullOrWhiteSpace(macAddress))
            return null;

        // Keeps only hex digits, upper-cased; for example, '01-23-45-67-89-ab' becomes
        // '0123456789AB'. Anything that does not leave exactly 12 digits is not treated as a MAC.
        var hex = new string(macAddress.Where(Uri.IsHexDigit).Select(char.ToUpperInvariant).ToArray());

        return hex.Length == 12 ? hex : null;
    }
}
