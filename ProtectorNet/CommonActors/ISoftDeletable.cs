using System;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Indicates that an item can be 'soft deleted'.  A soft deleted item is marked in the
    /// database to indicate it has been deleted.
    /// </summary>
    public interface ISoftDeletable
    {
        /// <summary>Deleted time</summary>
        DateTime? DeletedOn { get; set; }

        /// <summary>Whether or not item has been soft deleted.</summary>
        bool Deleted { get; }
    }
}
