/*
 * Carries the cards to disable and the tenant they belong to when a user is disabled.
 */
using ProtectorNet.Db;
using System;
using System.Collections.Generic;

namespace ProtectorNet.AD
{
    public class UserDisabledEventArgs : EventArgs
    {
        public UserDisabledEventArgs(List<Card> toDisable, Guid tenantId)
        {
            ToDisable = toDisable;
            TenantId = tenantId;
        }

        public Guid TenantId { get; set; }

        public List<Card> ToDisable { get; set; }
    }
}
