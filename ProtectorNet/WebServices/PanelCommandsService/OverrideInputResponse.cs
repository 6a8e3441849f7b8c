/*
 * Input override result that echoes the override type and passes the input id lists, keyed by
 * panel string, to AffectInputsResponseBase.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideInputResponse : AffectInputsResponseBase
    {
        public InputOverrideType OverrideType { get; set; }

        public OverrideInputResponse(InputOverrideType overrideType, Dictionary<string, List<int>> inputIds)
            : base(inputIds)
        {
            OverrideType = overrideType;
        }
    }
}
