/*
 * Resume result for floors, whose constructor hands the floor id lists, keyed by panel string,
 * unchanged to AffectFloorsResponseBase.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class ResumeFloorResponse : AffectFloorsResponseBase
    {
        public ResumeFloorResponse(Dictionary<string, List<int>> floorsByPanel) : base(floorsByPanel)
        {
            
        }
    }
}
