/*
 * The Entra ID app registration that the controller checks against Microsoft Graph: directory
 * (tenant) id, application (client) id, its client secret and the cloud it lives in.
 */
using ProtectorNet.Db.EntraID;

namespace ProtectorNet.WebAPI.Controllers.EntraIDService
{
    public class EntraIdCredentials
    {
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public EntraIDCloud Cloud { get; set; }
    }
}
