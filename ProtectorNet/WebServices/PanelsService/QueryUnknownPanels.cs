using ProtectorNet.Controllers;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// Paged query over the panels that connected but are not configured.
    /// </summary>
    public class QueryUnknownPanels : GenericPagedRequest<UnknownPanel>
    {
    }
}
