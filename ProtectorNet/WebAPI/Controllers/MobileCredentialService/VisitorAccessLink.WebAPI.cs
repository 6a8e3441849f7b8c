/*
 * Describes visitor access links to doors and the paged query over them. VisitorAccessLinkInfo
 * carries one link's reader, validity window, use count, target door and disabled flag.
 * QueryVisitorAccessLink adds an IsActive filter to the generic paged request typed on that info.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System;

namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService
{
    public class VisitorAccessLinkInfo
    {
        public int Id { get; set; }
        public Guid Identifier { get; set; }

        public string ReaderName { get; set; }

        public Reader Reader { get; set; }

        public DateTime? StartedOn { get; set; }

        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Count of times the link has been used.
        /// </summary>
        public int NumOfUses { get; set; }

        //Door Id - for PAC Door: Relay Id
        public int DoorId { get; set; }

        //Door Type - It determines Id's type
        //For PAC -> Relay, other supports refer to the door table:
        //   Door, OfflineDoor, OfflineGateway
        public DoorType DoorType { get; set; }

        public bool Disabled { get; set; }

        public DateTime? CreatedOn { get; set; }
    }

    public class QueryVisitorAccessLink : GenericPagedRequest<VisitorAccessLinkInfo>
    {
        /// <summary>
        /// Defaults to true, so a query that omits the flag is sent with true.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }
}
