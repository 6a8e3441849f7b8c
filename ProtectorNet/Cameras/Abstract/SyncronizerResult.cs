/*
 * Pairs the integrator that was synchronized with the SyncId of that run.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public class SyncronizerResult
    {
        public ICameraIntegrator Integrator { get; set; }
        public string SyncId { get; set; }
    }
}
