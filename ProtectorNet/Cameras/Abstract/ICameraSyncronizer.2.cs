/*
 * Contract for pulling cameras and groups from an integrator for one tenant; both calls default to
 * 3 attempts with a delay of 1000 between failures.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraSyncronizer
    {
        bool SupportsGroups { get; }
        /// <summary>
        /// The groups list is optional and defaults to null; the result pairs the integrator with a
        /// sync id.
        /// </summary>
        Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFalied = 3,
            int delayBetweenFailed = 1000, List<string> groups = null);
        Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, ICameraIntegrator integrator,
            int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000);

    }
}
