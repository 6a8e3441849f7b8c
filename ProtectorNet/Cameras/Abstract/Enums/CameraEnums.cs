/*
 * Holds a camera's sync state and a flag set of camera abilities.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum CameraStates
    {
        New,
        Updated,
        NotFound,
        Online,
        Offline,
        /// <summary>DW Spectrum: a camera added by a sync, then Inactive once a later sync updates it.</summary>
        Paused,
        Inactive,
        /// <summary>Valerus: a camera seen by a sync but not associated yet.</summary>
        NotAssociated,
        Unassociated = NotAssociated,
        /// <summary>Hikvision: a channel added by a sync, then AUTHED once a later sync updates it.</summary>
        UNAUTHED,
        AUTHED,
        /// <summary>ValnebexNet: a camera added by a sync, then Connected once a later sync updates it.</summary>
        Disabled,
        Connected = Online,
    }

    /// <summary>
    /// Each ability is a distinct bit, so PanTilt | Presets equals 5.
    /// </summary>
    [Flags]
    public enum CameraAbilities
    {
        None = 0,
        PanTilt = 1,
        Zoom = 2,   
        Presets = 4,
        PresetTours = 8,
        Focus = 16,
        PTZAbsolute = 32,
        PTZRelative = 64,
        PTZContinuous = 128,
        NONE = None,
        PTZ = PanTilt | Zoom,
        PTZ_PAN = PanTilt,
        PTZ_TILT = PanTilt,
        PTZ_ZOOM = Zoom,
        PTZ_PRESET = Presets,
        PTZPreset = Presets,
    }
}
