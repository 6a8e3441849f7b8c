/*
 * Turns an audit a lock reports through its gateway into status updates and notifications for the
 * tenant; the web-server link hands each audit on to it.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Lockset.Schlage.Common;

namespace ProtectorNet.Locksets.Schlage.WebServer.Audits
{
    public interface IEngageAuditProcessor
    {
        Task ProcessAsync(Guid tenantId, EngageAuditWrapper engageAudit);
    }
}
