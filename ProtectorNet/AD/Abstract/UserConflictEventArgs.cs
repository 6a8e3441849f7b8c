/*
 * Carries a count of user conflicts for UserConflict subscribers.
 */
using ProtectorNet.Db;
using System;

namespace ProtectorNet.AD.Abstract
{
    public class UserConflictEventArgs : EventArgs
    {
        public int Count { get; set; }
    }
}
