/*
 * Pairs the biometric integrator that was synchronized with the SyncId of that run.
 */
namespace ProtectorNet.Biometrics.Abstract.Models
{
    public class SyncronizerResult
    {
        public IBiometricIntegrator Integrator { get; set; }
        public string SyncId { get; set; }
    }
}
