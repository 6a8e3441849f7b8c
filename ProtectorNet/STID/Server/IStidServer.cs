/*
 * Declares the asynchronous remote operations: credit and language queries, site and
 * reader-configuration lookup, and virtual card list, read, add, edit, delete, revoke and send.
 * Most calls take the access token as an argument, while AddVirtualCard, EditVirtualCard and
 * SendVirtualCard carry it inside their request object.
 */
using ProtectorNet.STID.Server.DTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.STID.Server
{
    public interface IStidServer
    {
        Task<StidCreditsResponse> GetAvailableCredits(string accessToken);
        Task<StidGetLanguage> GetLanguage(string accessToken);
        Task<STIDResponseMessage> SetLanguage(string accessToken, string language);
        Task<List<STIDSiteResponse>> GetStidSiteList(string accessToken);
        Task<List<ReaderConfigurationResponse>> GetReaderConfigurationList(string accessToken, long siteId);
        Task<List<VirtualCardResponse>> GetVirtualCardList(string accessToken, long siteId);
        Task<VirtualCardResponse> GetVirtualCard(string accessToken, long cardId, long siteId);
        Task<STIDResponseMessage> AddVirtualCard(VirtualCardDetail newRequest);
        Task<STIDResponseMessage> EditVirtualCard(VirtualCardDetail newRequest);
        /// <summary>
        /// Arguments here come as site then card, the reverse of the order GetVirtualCard takes.
        /// </summary>
        Task<STIDResponse> DeleteVirtualCard(string AccessToken, long SiteId, long CardId);
        Task<STIDResponse> RevokeVirtualCard(string AccessToken, long SiteId, long CardId);
        Task<STIDResponse> SendVirtualCard(VirtualCardAccess newRequest);
    }
}
