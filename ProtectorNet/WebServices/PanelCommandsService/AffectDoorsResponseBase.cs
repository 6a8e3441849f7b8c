/*
 * Base for door results: the response status plus door id lists keyed by panel string. The
 * get-only dictionary can be replaced only by the constructor.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectDoorsResponseBase
    {
        public ResponseStatus ResponseStatus { get; set; }

        public Dictionary<string, List<int>> DoorsByPanel { get; } = new Dictionary<string, List<int>>();

        public AffectDoorsResponseBase(Dictionary<string, List<int>> doorsByPanel)
        {
            DoorsByPanel = doorsByPanel;
        }
    }
}
