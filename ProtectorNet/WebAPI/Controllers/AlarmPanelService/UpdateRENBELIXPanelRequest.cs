/*
 * Update request for a RENBELIX panel that adds nothing to GenericUpdateRequest.
 */
namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;
using ProtectorNet.WebAPI.Common.DTOs;

public class UpdateRENBELIXPanelRequest : GenericUpdateRequest
{
  
}
