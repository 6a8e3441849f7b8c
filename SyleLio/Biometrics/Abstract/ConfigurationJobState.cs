/*
 * Where a job that configures all readers of a biometric integrator stands.
 */
namespace ProtectorNet.Biometrics.Abstract
{
    public enum ConfigurationJobState
    {
        Pending,
        InProgress,
        Successful,
        Failed,
        Cancelled,
    }
}
