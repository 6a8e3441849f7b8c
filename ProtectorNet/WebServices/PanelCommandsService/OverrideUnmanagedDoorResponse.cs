/*
 * Unmanaged door override result that echoes the override type and UnmanagedDoorTimeZoneMode; the
 * door id lists, keyed by panel string, go unchanged to AffectDoorsResponseBase.
 */
using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideUnmanagedDoorResponse : AffectDoorsResponseBase
    {
        public UnmanagedDoorTimeZoneMode TimeZoneMode { get; set; }
        public OverrideTypes OverrideType { get; set; }

        public OverrideUnmanagedDoorResponse(OverrideTypes overrideType, UnmanagedDoorTimeZoneMode timeZoneMode,
                                     Dictionary<string, List<int>> doorsByPanel)
            : base(doorsByPanel)
        {
            TimeZoneMode = timeZoneMode;
            OverrideType = overrideType;
        }
    }
}
