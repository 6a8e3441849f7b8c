/*
 * Pairs the synchronised integrator with the sync id string.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public class SyncronizerResult
    {
        public ICameraIntegrator Integrator { get; set; }
        public string SyncId { get; set; }
    }
}
