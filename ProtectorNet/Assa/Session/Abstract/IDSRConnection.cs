/*
 * Describes one connection inside a tenant's session. The session, server address, port, context
 * and service clients are read-only, while the partition and site ids can be reassigned after
 * creation. PartitionScopes lists the partitions the connection covers, in addition to its own
 * PartitionId.
 */
using System.Collections.Generic;

namespace ProtectorNet.Assa.Session.Abstract
{
    /// <summary>
    /// Connection between DSR and Odyssey Server
    /// </summary>
    public interface IDSRConnection
    {
        /// <summary>
        /// Created for the tenant with which the connection is established.
        /// </summary>
        IDSRSession DSRSession { get; }

        /// <summary>
        /// Address of DSR.
        /// </summary>
        string ServerAddress { get; }

        /// <summary>
        /// Port to be used during communication.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Exposes no setter, like ServerAddress and Port and unlike PartitionId and SiteId.
        /// </summary>
        string Context { get; }

        /// <summary>
        /// Partition Id of the connection.
        /// </summary>
        int PartitionId { get; set; }

        /// <summary>
        /// Site Id of the connection.
        /// </summary>
        int SiteId { get; set; }

        /// <summary>
        /// Partition ids within scope of the connection.
        /// </summary>
        IEnumerable<int> PartitionScopes { get; }

        /// <summary>
        /// Web services for doing various operation with DSR.
        /// </summary>
        IDSRClientWS ClientWS { get; }
    }
}
