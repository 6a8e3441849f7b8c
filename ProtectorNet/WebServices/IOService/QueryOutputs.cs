/*
 * Defines the paged request for querying panel outputs and the entry type it returns; the generic
 * argument of GenericPagedRequest ties the request to QueryOutputResult. Its filters are nullable,
 * so each can be left unset, and unlike the inputs request it has no IO-panel or software-input
 * filters.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.IOService
{
    /// <summary>
    /// Request class for querying outputs
    /// </summary>
    public class QueryOutputs : GenericPagedRequest<QueryOutputResult>
    {
        /// <summary>
        /// Panel partition id
        /// </summary>
        public int? PartitionId { get; set; }
        /// <summary>
        /// Site id
        /// </summary>
        public int? SiteId { get; set; }
        /// <summary>
        /// Only returns entries that can support schedule
        /// </summary>
        public bool? OnlySupportingSchedule { get; set; }
    }
    /// <summary>
    /// Represents query response entry
    /// </summary>
    public class QueryOutputResult
    {
        /// <summary>
        /// Object id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// default relay usage val
        /// </summary>
        public int DefaultRelayUsageVal { get; set; }
        /// <summary>
        /// relay usage val
        /// </summary>
        public int RelayUsageVal { get; set; }
        /// <summary>
        /// Whether the output is normally closed.
        /// </summary>
        public bool IsNormallyClosed { get; set; }
        /// <summary>
        /// Index of the output on the panel.
        /// </summary>
        public int IndexOnPanel { get; set; }
        /// <summary>
        /// Door index of the output; not nullable, so every entry carries a value.
        /// </summary>
        public int DoorIndex { get; set; }
        /// <summary>
        /// Device name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Whether events of the output are not reported, as on inputs.
        /// </summary>
        public bool DoNotReportEvents { get; set; }
        /// <summary>
        /// Global external buzzer flag and its variant for held-open.
        /// </summary>
        public bool GlobalExternalBuzzer { get; set; }
        public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }
        /// <summary>
        /// Id of the parent panel
        /// </summary>
        public int ParentPanelId { get; set; }
        /// <summary>
        /// Panel mac address
        /// </summary>
        public string ParentPanelMac { get; set; }
        /// <summary>
        /// Customer Id
        /// </summary>
        public int CustomerId { get; set; }
        /// <summary>
        /// Parent name
        /// </summary>
        public string ParentName { get; set; }
        /// <summary>
        /// Time zone and holiday group ids are nullable, so either may be absent.
        /// </summary>
        public int? TimeZoneId { get; set; }
        public int? HolidayGroupId { get; set; }
    }
}
