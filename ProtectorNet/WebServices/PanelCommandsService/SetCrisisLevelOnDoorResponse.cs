/*
 * Crisis level result that echoes the level and passes the door id lists, keyed by panel string,
 * to AffectDoorsResponseBase.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class SetCrisisLevelOnDoorResponse : AffectDoorsResponseBase
    {
        public int CrisisLevel { get; set; }

        public SetCrisisLevelOnDoorResponse(int crisisLevel, Dictionary<string,List<int>> doorsByPanel)
            : base(doorsByPanel)
        {
            CrisisLevel = crisisLevel;
        }
    }
}
