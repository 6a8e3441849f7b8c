/*
 * Defines the request bodies for access-code operations on one panel. Every record inherits
 * PanelId and an optional MasterCode from AccessCodeRequest and adds only the fields of its own
 * operation.
 */
namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    public record AccessCodeRequest
    {
        public int PanelId { get; init; }
        public string? MasterCode { get; init; }
    }

    public record CreateRequest : AccessCodeRequest
    {
        public string Name { get; init; }
        public string Value { get; init; }
    }

    public record UpdateRequest : AccessCodeRequest
    {
        /// <summary>
        /// The index is an int here and in RemoveRequest, but a uint in the attribute and assign
        /// records.
        /// </summary>
        public int AccessCodeIndex { get; init; }
        public string Name { get; init; }
        public string Value { get; init; }
    }

    public record UpdateAttributesRequest : AccessCodeRequest
    {
        public uint AccessCodeIndex { get; init; }
        public AccessCodeAttributesVals Attributes { get; init; }
    }

    public record AssignRequest : AccessCodeRequest
    {
        public uint AccessCodeIndex { get; init; }
        public int[] PartitionIndice { get; init; }
    }

    public record RemoveRequest : AccessCodeRequest
    {
        public int AccessCodeIndex { get; init; }
    }
}
