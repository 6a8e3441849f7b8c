/*
 * Fetches an executable action plan by tenant and id; clearing also takes a customer id.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE.Server
{
    public interface IActionPlanCachedDataManger
    {
        Task<IExecutableActionPlan> FindById(Guid tenantId, int id);
        void ClearById(Guid tenantId, int customerId, int id);
    }
}
