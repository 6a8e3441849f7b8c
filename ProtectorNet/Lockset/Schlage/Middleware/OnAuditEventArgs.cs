/*
 * EventArgs subclass carrying one audit record to audit event subscribers.
 */
using System;
using ProtectorNet.Lockset.Schlage.Common;


namespace ProtectorNet.Lockset.Schlage.Middleware
{
    public class OnAuditEventArgs : EventArgs
    {
        /// <summary>
        /// Null until the raiser assigns it.
        /// </summary>
        public EngageAuditWrapper Audit { get; set; }
    }
}
