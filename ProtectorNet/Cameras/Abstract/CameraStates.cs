/*
 * Lists the three states a stored camera record can take.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public enum CameraStates
    {
        New,
        Updated,
        NotFound
    }
}
