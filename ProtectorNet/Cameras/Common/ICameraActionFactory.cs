/*
 * Hands out the action set for a given integrator type.
 */
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.Cameras.Common
{
    public interface ICameraActionFactory
    {
        ICameraIntegratorActions GetActions(CameraIntegratorType type);
    }
}
