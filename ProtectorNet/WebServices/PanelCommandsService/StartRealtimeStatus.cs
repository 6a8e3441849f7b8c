/*
 * Request to begin live status updates, narrowed by partition ids or panel MAC addresses, or tied
 * to an earlier session through a Guid.
 */
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class StartRealtimeStatus
    {
        /// <summary>
        /// Null when no earlier Guid is supplied.
        /// </summary>
        [Description("Existing Guid provided by previous status request")]
        public Guid? ExistingId { get; set; }

        [Description("Optional Partition Filter")]
        public IEnumerable<int> PartitionIds { get; } = new List<int>();

        [Description("Optional List of Panel Mac Address. Use either MacAddress for singluar or MacAddresses for multiple, never both.")]
        public IEnumerable<string> MacAddresses { get; } = new List<string>();

        /// <summary>
        /// Both filters are get-only, so only this constructor can replace the empty defaults; the
        /// sequences are stored as given, not copied.
        /// </summary>
        public StartRealtimeStatus(IEnumerable<int> partitionIds, IEnumerable<string> macAddresses)
        {
            PartitionIds = partitionIds;
            MacAddresses = macAddresses;
        }


    }
}
