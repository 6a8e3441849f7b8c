/*
 * Update result for a RENBELIX panel, passing the panel id and change count to
 * GenericUpdateResponse.
 */
namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

using ProtectorNet.WebAPI.Common.DTOs;

public class UpdateRENBELIXPanelResponse : GenericUpdateResponse
{
    public UpdateRENBELIXPanelResponse(int id, int changes) : base(id, changes)
    {
    }
}
