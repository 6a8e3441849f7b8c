/*
 * Declares asynchronous calls against the cloud account: registering, listing, renaming and
 * deleting sites, managing their devices and operators, and reading firmware information. Every
 * call takes an auth token, and site-scoped calls also need a site reference.
 */
using static ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageCloudService
    {
        Task<string> RegisterSite(string name, string authToken, string b64SiteKey);
        Task<List<DeviceListResponse>> GetEngageDevices(string siteReference, string authToken);
        Task<List<SitesResponse>> GetEngageSites(string authToken);
        Task<string> InviteToSite(string authToken, string operatorEmail, string role, string siteReference);
        Task<List<GetOperatorsResponse>> GetSiteOperators(string authToken, string siteReference);
        Task<string> EditEngageSiteName(string authToken, string siteReference, string newName);
        /// <summary>
        /// This is the only edit that also needs a timestamp string, and it returns a typed
        /// response instead of a string.
        /// </summary>
        Task<EngageDeviceEditNameResponse> EditEngageDeviceName(string authToken, string siteReference, string newName, string deviceReference, string timestamp);
        Task<string> DeleteEngageSite(string authToken, string siteReference);
        Task<string> DeleteEngageDevice(string authToken, string siteReference, string deviceReference);
        Task<List<EngageFirmwareInfoResponse>> GetEngageFirmwareInfo(string authToken, string deviceType);
    }
}
