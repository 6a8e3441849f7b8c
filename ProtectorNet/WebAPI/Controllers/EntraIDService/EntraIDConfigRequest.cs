/*
 * A new Entra ID configuration: the credentials, the sync interval and whether profile pictures
 * are imported as user photos.
 */
namespace ProtectorNet.WebAPI.Controllers.EntraIDService
{
    public class EntraIDConfigRequest : EntraIdCredentials
    {
        public int PollingTime { get; set; }
        public bool ImportProfilePictures { get; set; }
    }
}
