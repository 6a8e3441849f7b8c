/*
 * The engine that detects motion for a camera profile.
 */
namespace ProtectorNet.Cameras.Common.Enums
{
    public enum MotionEngineType
    {
    }
}
