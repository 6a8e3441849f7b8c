/*
 * Request bodies for zone commands. The base class lists target zone ids, and each subclass adds
 * one bool, for bypass itself or for enabling bypass or chime functions.
 */
namespace ProtectorNet.WebAPI.Controllers.IxroViamandService
{
    public class AlarmZoneCommandRequest
    {
        public List<int> ZoneIds { get; set; }
    }

    public class BypassZoneRequest : AlarmZoneCommandRequest
    {
        public bool Bypass { get; set; }
    }

    public class SetZoneBypassEnableRequest : AlarmZoneCommandRequest
    {
        public bool Enable { get; set; }
    }

    public class SetZoneChimeFunctionEnableRequest : AlarmZoneCommandRequest
    {
        public bool Enable { get; set; }
    }
}
