/*
 * Defines two command request records that extend AlarmAccesscodeCommandRequest, one adding a
 * string value and the other an AccessCodeAttributes payload.
 */
using ProtectorNet.Alarm.Abstract.Enums;

namespace ProtectorNet.WebAPI.Controllers.IxroViamandService
{
    public record SetValueRequest : AlarmAccesscodeCommandRequest
    {
        public string Value { get; set; }
    }

    public record SetAttributesRequest : AlarmAccesscodeCommandRequest
    {
        public AccessCodeAttributes Attributes { get; set; }
    }
}
