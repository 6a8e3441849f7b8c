using System;
using System.Threading.Tasks;

namespace ProtectorNet.Assa.Session.Abstract
{
    /// <summary>
    /// Handles all the DSR notification events.
    /// </summary>
    public interface IDSRNotificationProcessor
    {
        /// <summary>
        /// Adds new logs details in to database, which is provided via callback event from IInstructionCallback.
        /// </summary>
        /// <param name="tenantId">The current tenant for which logs is to be added.</param>
        Task<string> GetNewLogs(Guid tenantId);
    }
}
