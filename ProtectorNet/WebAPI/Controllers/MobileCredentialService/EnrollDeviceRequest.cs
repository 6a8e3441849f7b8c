/*
 * Input for enrolling a phone device as a credential: an optional name, whether a visitor pass
 * comes with it and its maximum length, plus a PIN and an email.
 */
namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService
{
    public class EnrollDeviceRequest
    {
        /// <summary>
        /// Optional Name or Description for the device (credential) that will be enrolled.
        /// </summary>
        public string Name { get; set; }

       
        /// <summary>
        /// True if visitor pass will be generated for the enrolled device.
        /// </summary>
        public bool HasVisitorAccessLink { get; set; }

        /// <summary>
        /// Only for visitor access link - In Hours
        /// eg 12.5 = 12 hrs and 30 minutes.
        /// </summary>
        public float? VisitorPassMaxDuration { get; set; }

        /// <summary>
        /// Nullable, so a request can leave the PIN out.
        /// </summary>
        public int? PinNumber { get; set; }

        public string Email { get; set; }
    }
}
