/*
 * Where one reader stands in a job that configures all readers of a biometric integrator.
 */
namespace ProtectorNet.Biometrics.Abstract
{
    public enum DeviceJobState
    {
        Pending,
        Running,
        Succeeded,
        Failed,
    }
}
