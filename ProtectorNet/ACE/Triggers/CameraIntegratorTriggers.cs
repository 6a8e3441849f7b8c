/*
 * Online and offline states for a camera integrator, stored as single-bit flag values.
 */
namespace ProtectorNet.ACE.Triggers;

using System;

/// <summary>
/// Camera Integrator (Drive), Integrator online without cameras.
/// </summary>
[Flags]
public enum CameraIntegratorTriggers : int
{
    Online = 0x01,
    Offline = 0x02
}
