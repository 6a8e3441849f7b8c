/*
 * Pulse result that passes the door id lists, keyed by panel string, unchanged to
 * AffectDoorsResponseBase.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class PulseDoorResponse : AffectDoorsResponseBase
    {
        public PulseDoorResponse(Dictionary<string, List<int>> doorsByPanel)
            : base(doorsByPanel)
        {
        }
    }
}
