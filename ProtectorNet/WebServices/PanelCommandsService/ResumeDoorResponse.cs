/*
 * Resume result for doors, whose constructor hands the door id lists, keyed by panel string,
 * unchanged to AffectDoorsResponseBase.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class ResumeDoorResponse : AffectDoorsResponseBase
    {
        public ResumeDoorResponse(Dictionary<string, List<int>> doorsByPanel)
            : base(doorsByPanel)
        {
            
        }
    }
}
