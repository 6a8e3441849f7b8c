/*
 * Marker attribute whose presence alone sets LiveCamera true in StateEnumerator.
 */
namespace ProtectorNet.Notifications
{
    public class SupportsLiveCameraAttribute : Attribute
    {
        public SupportsLiveCameraAttribute()
        {
        }
    }
}
