/*
 * Sends a named method call with arguments to one group within a tenant.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeCommunicator
    {
        Task SendGroup(Guid tenantId, string groupId, string method, params object[] args);
    }
}
