/*
 * One reader's status as its biometric server reports it, by the server's device id.
 */
namespace ProtectorNet.Biometrics.Abstract.Models
{
    public class DeviceStatusResponse
    {
        public string DeviceId { get; set; }
        public string Status { get; set; }
    }
}
