/*
 * Adds SourceId, held as a string, to the fields inherited from GenericAddResponse.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService;

public class AddPresetResponse : GenericAddResponse
{
    public string SourceId { get; set; }
}
