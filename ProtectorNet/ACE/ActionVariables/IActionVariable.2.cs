/*
 * Variables whose value is set as IT and read asynchronously as OT through a context, plus a store
 * for global variables keyed by tenant, partition and key.
 */
using ProtectorNet.ACE.Abstract;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.ActionVariables {
    public interface IActionVariable<IT, OT>
    {
        Task<OT> GetValue(IActionContext context);

        void SetValue(IT val);
    }

    public interface IGlobalVariableManager
    {
        Task<object> GetGlobalVariable(Guid tenantId, int partitionId, string key);
        Task SetGlobalVariable(Guid tenantId, int partitionId, string key, object obj);
    }
}
