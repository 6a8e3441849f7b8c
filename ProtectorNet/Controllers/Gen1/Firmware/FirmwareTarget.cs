/*
 * The immutable result of FirmwareOverrides.Resolve: the device type to load, an optional file
 * name that replaces that type's own file, and the override text along with any error met while
 * applying it.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Firmware;

/// <summary>
/// What a panel is updated with, and the override that was asked for, if any.
/// </summary>
public sealed class FirmwareTarget
{
    public FirmwareDeviceType Type { get; }
    public string FileName { get; }
    public string Override { get; }
    public FirmwareOverrideError Error { get; }

    /// <summary>
    /// An override that was refused still sets Override, so Error is what decides whether it took
    /// effect.
    /// </summary>
    public bool IsOverridden => Override is not null && Error == FirmwareOverrideError.None;

    public FirmwareTarget(FirmwareDeviceType type, string fileName = null, string @override = null,
        FirmwareOverrideError error = FirmwareOverrideError.None)
    {
        Type = type;
        FileName = fileName;
        Override = @override;
        Error = error;
    }
}
