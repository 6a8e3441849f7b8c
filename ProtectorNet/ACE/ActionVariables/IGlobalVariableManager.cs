/*
 * Async store of global variables, each one addressed by tenant id, partition id and key together.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.ActionVariables
{
    public interface IGlobalVariableManager
    {
        Task<object> GetGlobalVariable(Guid tenantId, int partitionId, string key);

        Task SetGlobalVariable(Guid tenantId, int partitionId, string key, object obj);
    }
}
