/*
 * Adds a camera by its address to a recording server (POST /api/Cameras); the server then probes
 * it with the credentials given.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class AddCameraRequest
    {
        [Required]
        public int RecordingServerId { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        [Required]
        public string IpAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
