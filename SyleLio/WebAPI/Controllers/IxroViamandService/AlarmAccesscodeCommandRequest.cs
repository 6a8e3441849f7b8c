/*
 * Request records for access-code commands. The base record lists target access code ids, and each
 * derived record adds one parameter: a label, a value or AccessCodeAttributes.
 */
using ProtectorNet.Alarm.Abstract.Enums;

namespace ProtectorNet.WebAPI.Controllers.IxroViamandService
{
    public record AlarmAccesscodeCommandRequest
    {
        public List<int> AccessCodeIds { get; set; }
    }

    public record SetLabelRequest : AlarmAccesscodeCommandRequest
    {
        public string Label { get; set; }
    }

    public record SetValueRequest : AlarmAccesscodeCommandRequest
    {
        public string Value { get; set; }
    }

    public record SetAttributesRequest : AlarmAccesscodeCommandRequest
    {
        public AccessCodeAttributes Attributes { get; set; }
    }
}
