/*
 * Declares asynchronous cloud calls for sites, devices, operators and firmware information. Every
 * method takes an auth token as a parameter, and most also take a site reference.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageCloudService
    {
        Task<string> RegisterSite(string name, string authToken, string b64SiteKey);
        /// <summary>
        /// Unlike the other calls, GetEngageDevices takes the site reference before the auth token,
        /// so positional arguments must follow this order.
        /// </summary>
        Task<List<DeviceListResponse>> GetEngageDevices(string siteReference, string authToken);
        Task<List<SitesResponse>> GetEngageSites(string authToken);
        Task<string> InviteToSite(string authToken, string operatorEmail, string role, string siteReference);
        Task<List<GetOperatorsResponse>> GetSiteOperators(string authToken, string siteReference);
        Task<string> EditEngageSiteName(string authToken, string siteReference, string newName);
        Task<EngageDeviceEditNameResponse> EditEngageDeviceName(string authToken, string siteReference, string newName, string deviceReference, string timestamp);
        Task<string> DeleteEngageSite(string authToken, string siteReference);
        Task<string> DeleteEngageDevice(string authToken, string siteReference, string deviceReference);
        Task<List<EngageFirmwareInfoResponse>> GetEngageFirmwareInfo(string authToken, string deviceType);
    }
}
