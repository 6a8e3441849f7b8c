/*
 * Floor override result that echoes the override type and timezone mode beside the floor id lists,
 * keyed by panel string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideFloorResponse : AffectFloorsResponseBase
    {
        [Description("Floor timeZone mode")]
        public FloorTimeZoneMode TimeZoneMode { get; set; }

        [Description("Type of override")]
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// The parameter order is override type, then mode, then the dictionary, which goes to
        /// AffectFloorsResponseBase as passed.
        /// </summary>
        public OverrideFloorResponse(OverrideTypes overrideType, FloorTimeZoneMode timeZoneMode, Dictionary<string, List<int>> floorsByPanel)
            : base(floorsByPanel)
        {
            OverrideType = overrideType;
            TimeZoneMode = timeZoneMode;
        }
    }
}
