/*
 * How a recording server finds cameras: none, semi or auto.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum CameraDiscoveryMode
    {
        None,
        Semi,
        Auto,
        // Discovery with the server's DiscoveryCredentials (ConfigService warns when there are none).
        Credentials,
    }
}
