using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.IOService
{
    /// <summary>
    /// Request class for querying inputs
    /// </summary>
    public class QueryInputs : GenericPagedRequest<QueryInputResult>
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
        /// Only return the device type is IO panel
        /// </summary>
        public bool? OnlyIOPanel { get; set; }
        /// <summary>
        /// Only returns entries that can support schedule
        /// </summary>
        public bool? OnlySupportingSchedule { get; set; }
        /// <summary>
        /// Only return the device type is software inputs
        /// </summary>
        public bool? OnlySoftwareInputs { get; set; }
    }
    /// <summary>
    /// Represents query response entry
    /// </summary>
    public class QueryInputResult
    {
        /// <summary>
        /// Object id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// What input usage does this input have. Possible values(0-3Unused, 1-REX, 2-DoorContact, 3-Lockset)
        /// </summary>
        public int InputUsageVal { get; set; }
        /// <summary>
        /// Whether the input is supervised
        /// </summary>
        public bool IsSupervised { get; set; }
        /// <summary>
        /// Whether to invert input sense
        /// </summary>
        public bool IsInverted { get; set; }
        /// <summary>
        /// Whether events of the input are not reported
        /// </summary>
        public bool DoNotReportEvents { get; set; }
        /// <summary>
        /// Index of the input on the panel
        /// </summary>
        public int IndexOnPanel { get; set; }
        /// <summary>
        /// Name of the input
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Id of the parent panel
        /// </summary>
        public int ParentPanelId { get; set; }
        /// <summary>
        /// Panel mac address
        /// </summary>
        public string ParentPanelMac { get; set; }
        /// <summary>
        /// Parent name
        /// </summary>
        public string ParentName { get; set; }
        /// <summary>
        /// Customer Id
        /// </summary>
        public int CustomerId { get; set; }
        /// <summary>
        /// Time zone Id
        /// </summary>
        public int? TimeZoneId { get; set; }
        /// <summary>
        /// Holiday group Id
        /// </summary>
        public int? HolidayGroupId { get; set; }
        /// <summary>
        /// Is there a 'Software input' or 'Backbone Input' is being used. This input is associated to bioenrollment socket.
        /// Currently, only Sagem devices support this attribute
        /// </summary>
        public bool SoftwareInput { get; set; }
        /// <summary>
        /// Use linked input
        /// </summary>
        public bool UseLinkedInput { get; set; }
        /// <summary>
        /// Use linked relay
        /// </summary>
        public bool UseLinkedRelay { get; set; }
        /// <summary>
        /// Whether this input is virtual or not
        /// </summary>
        public bool Virtual { get; set; }
        /// <summary>
        /// LinkedIOIndex
        /// </summary>
        public int? LinkedIOIndex { get; set; }
    }
}
