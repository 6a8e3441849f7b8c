/*
 * Finds an executable action plan by tenant and id, and clears a cached entry by tenant, customer
 * and id.
 */
using ProtectorNet.ACE.Abstract;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Server {
    public interface IActionPlanCachedDataManger {

        Task<IExecutableActionPlan> FindById(Guid tenantId, int id);
        void ClearById(Guid tenantId, int customerId, int id);
    }

}
