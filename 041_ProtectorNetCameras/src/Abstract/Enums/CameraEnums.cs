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
    }
}
