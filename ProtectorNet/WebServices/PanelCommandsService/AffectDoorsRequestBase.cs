/*
 * Base for door requests: a settable list of door ids, empty unless the request supplies one.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectDoorsRequestBase
    {
        public List<int> DoorIds { get; set; } = new List<int>();
    }
}
