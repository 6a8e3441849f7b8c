/*
 * Door override result that echoes the override type and DoorTimeZoneMode; the door id lists,
 * keyed by panel string, go unchanged to AffectDoorsResponseBase.
 */
using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideDoorResponse : AffectDoorsResponseBase
    {
        public DoorTimeZoneMode TimeZoneMode { get; set; }
        public OverrideTypes OverrideType { get; set; }

        public OverrideDoorResponse(OverrideTypes overrideType, DoorTimeZoneMode timeZoneMode,
                                     Dictionary<string, List<int>> doorsByPanel)
            : base(doorsByPanel)
        {
            OverrideType = overrideType;
            TimeZoneMode = timeZoneMode;
        }
    }
}
