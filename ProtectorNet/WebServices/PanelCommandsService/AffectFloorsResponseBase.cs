/*
 * Base for floor results: the response status plus floor id lists keyed by panel string, which the
 * constructor replaces with the caller's dictionary as given.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectFloorsResponseBase
    {
        public ResponseStatus ResponseStatus { get; set; }

        public Dictionary<string, List<int>> FloorsByPanel { get; set; } = new Dictionary<string, List<int>>();

        public AffectFloorsResponseBase(Dictionary<string, List<int>> floorsByPanel)
        {
            FloorsByPanel = floorsByPanel;
        }
    }
}
