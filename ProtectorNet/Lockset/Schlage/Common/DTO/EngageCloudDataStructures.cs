/*
 * Groups plain nested data classes for Engage cloud calls: site registration and invites, site,
 * device, operator and firmware replies, and the request shapes used by the client REST API. The
 * outer class has no members of its own, so callers name nested types as
 * EngageCloudDataStructures.SitesResponse and so on. None of these classes has serialization
 * attributes, so property names map to keys exactly as written. SitesResponse is the one place
 * where cloud data meets local ProtectorNet.Db records.
 */
using System;
using System.Collections.Generic;

using ProtectorNet.Db;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    public class EngageCloudDataStructures
    {
        #region Requests
        /// <summary>
        /// Site registration body; the key is carried as Base64 text and the software key string is
        /// passed as given.
        /// </summary>
        public class EngageSiteRegisterRequest
        {
            public string SiteName { get; set; }
            public string Base64Key { get; set; }
            public bool IsEngageManaged { get; set; }
            public string SiteSoftwareKey { get; set; }
        }

        public class EngageInviteSiteRequest
        {
            public string Email { get; set; }
            public string Role { get; set; }
            public string SiteReference { get; set; }
        }
        #endregion Requests

        #region Responses
        public class GetSitesResponse
        {
            /// <summary>
            /// Results holds one SitesResponse per site in the reply.
            /// </summary>
            public List<SitesResponse> Results { get; set; }
        }

        public class SitesResponse
        {
            public string SiteReference { get; set; }
            public string Name { get; set; }

            public bool IsEngageManaged { get; set; }
            /// <summary>
            /// Site and Partition are local database entities, not cloud fields; they stay null
            /// until code sets them.
            /// </summary>
            public Site AssociatedSite { get; set; }
            public Partition AssociatedPartition { get; set; }
        }

        public class EngageSiteEditNameResponse
        {
            public string SiteReference { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// IsEngageManaged is a string here but a bool in SitesResponse and
            /// EditEngageSiteNameRequest, so moving it between these types needs parsing.
            /// </summary>
            public string IsEngageManaged { get; set; }
        }

        public class EngageDeviceEditNameResponse
        {
            public string DeviceReference { get; set; }
            public string FriendlyName { get; set; }
            public string DeviceType { get; set; }
            public string SerialNumberShort { get; set; }
            public string SerialNumberLong { get; set; }
            /// <summary>
            /// Spelled Timestamp here but TimeStamp in DeviceListResponse; a case-sensitive mapper
            /// binds these to different keys.
            /// </summary>
            public string Timestamp { get; set; }
        }

        /// <summary>
        /// Pairs a site reference with a password string.
        /// </summary>
        public class ChangeEngagePassword
        {
            public string SiteReference { get; set; }
            public string Password { get; set; }
        }
        #endregion Responses

        #region RequestsAndResponses
        public class DeviceListResponse
        {
            public string DeviceReference { get; set; }
            public string FriendlyName { get; set; }
            public string DeviceType { get; set; }
            public string SerialNumberShort { get; set; }
            public string SerialNumberLong { get; set; }
            public string TimeStamp { get; set; }
        }

        public class GetOperatorsResponse
        {
            public string UserName { get; set; }
            public string Role { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            /// <summary>
            /// OperatorId is a long, while the local ids in ClientEngageCloudRequest are ints.
            /// </summary>
            public long OperatorId { get; set; }
        }

        public class EditEngageSiteNameRequest
        {
            public string Name { get; set; }
            public bool IsEngageManaged { get; set; }
        }

        public class EditEngageDeviceNameRequest
        {
            public string FriendlyName { get; set; }
            /// <summary>
            /// Timestamp stays a string, as in the device replies, so no date parsing happens in
            /// these classes.
            /// </summary>
            public string Timestamp { get; set; }
        }

        public class EngageSiteLookupResponse
        {
            public string Text { get; set; }
            public string Value { get; set; }
        }
        #endregion RequestsAndResponses

        #region ClientRESTApi
        /// <summary>
        /// Mixes local int ids (SiteId, PartitionId) with cloud credentials and a site reference;
        /// unset ints default to 0.
        /// </summary>
        public class ClientEngageCloudRequest
        {
            public int SiteId { get; set; }
            public string Email { get; set; }
            public string Password { get; set; }
            public string SiteReference { get; set; }
            public string Name { get; set; }
            public string PartitionName { get; set; }
            public int PartitionId { get; set; }
        }

        /// <summary>
        /// Email and Password are kept apart from OperatorEmail and OperatorRole, which line up
        /// with the Email and Role fields of EngageInviteSiteRequest.
        /// </summary>
        public class ClientEngageInviteRequest
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public string SiteReference { get; set; }
            public string OperatorEmail { get; set; }
            public string OperatorRole { get; set; }
        }

        /// <summary>
        /// Every field is a string, and any field the caller leaves unset stays null.
        /// </summary>
        public class ClientEngageEditDeleteRequest
        {
            public string SiteReference { get; set; }
            public string DeviceReference { get; set; }
            public string NewName { get; set; }
            public string Timestamp { get; set; }
            public string Description { get; set; }
        }
        #endregion ClientRESTApi

        #region FirmwareResponse
        public class EngageFirmwareInfoResponse
        {
            public string Description { get; set; }
            public string DeviceType { get; set; }
            public string ExtendedVersion { get; set; }
            /// <summary>
            /// IsPublic is the only bool field; ReleaseDate is stored as raw text.
            /// </summary>
            public bool IsPublic { get; set; }
            public string Name { get; set; }
            public string ReleaseDate { get; set; }
            public string Version { get; set; }
            /// <summary>
            /// Each link pairs an Href with a Rel string.
            /// </summary>
            public List<EngageFirmwareLinks> Links { get; set; }
        }

        public class EngageFirmwareLinks
        {
            public string Href { get; set; }
            public string Rel { get; set; }
        }
        #endregion FirmwareResponse
    }
}
