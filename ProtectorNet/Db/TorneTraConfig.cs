/*
 * Keeps the account and site settings for a TorneTra connection together with lists of related
 * ids. Each id list is held as a JSON string column rather than a child table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Db
{
    public class TorneTraConfig
    {
        #region Storage fields
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Secret { get; set; }
        public int AccountId { get; set; }
        public int SiteId { get; set; }
        public string KeyDataIds { get; set; }
        public string ScheduleIds { get; set; }
        public string PrivilegeIds { get; set; }
        public string SpaceIds { get; set; }
        public string KeyHolderIds { get; set; }
        public DateTime LastUpdate { get; set; }
        #endregion
        /// <summary>
        /// Every id list starts as the JSON text of an empty List&lt;int&gt;, which is "[]", so
        /// each column holds a valid array from creation. Id and LastUpdate keep their default
        /// values here.
        /// </summary>
        public TorneTraConfig(string userId, string secret, int accountId, int siteId)
        {
            UserId = userId;
            Secret = secret;
            AccountId = accountId;
            SiteId = siteId;
            KeyDataIds = JsonConvert.SerializeObject(new List<int>());
            KeyHolderIds = JsonConvert.SerializeObject(new List<int>());
            ScheduleIds = JsonConvert.SerializeObject(new List<int>());
            PrivilegeIds = JsonConvert.SerializeObject(new List<int>());
            SpaceIds = JsonConvert.SerializeObject(new List<int>());
        }
    }
}
