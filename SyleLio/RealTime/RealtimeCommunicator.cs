/*
 * Sends a hub method call with its arguments to every client in one tenant-scoped SignalR group,
 * using the injected hub context from outside the hub.
 */
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.RealTime.Abstract;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.RealTime
{
    public class RealtimeCommunicator : IRealtimeCommunicator
    {
        private readonly IHubContext<NotificationHub> _hubContext;

        public RealtimeCommunicator(IHubContext<NotificationHub> hubContext)
        {
            _hubContext = hubContext;
        }

        /// <summary>
        /// groupId follows the tenant prefix, so partition::7 for tenant T targets
        /// tenant::T::partition::7.
        /// </summary>
        public async Task SendGroup(Guid tenantId, string groupId, string method, params object[] args)
        {
            // Send specific method to specific group
            await _hubContext.Clients.Groups("tenant::" + tenantId + "::" + groupId).SendCoreAsync(method, args);
        }
    }
}
