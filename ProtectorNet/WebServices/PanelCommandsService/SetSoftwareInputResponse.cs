/*
 * Software input result that echoes the requested State and passes the input id lists, keyed by
 * panel string, to AffectInputsResponseBase.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class SetSoftwareInputResponse : AffectInputsResponseBase
    {
        public bool State { get; set; }

        public SetSoftwareInputResponse(bool state, Dictionary<string, List<int>> inputIds)
            : base(inputIds)
        {
            State = state;
        }
    }
}
