/*
 * Paged query request for notification styles, adding an optional partition filter, two boolean
 * restrictions and a nullable StyleOnly flag.
 */
using System;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ProtectorNet.Db;
using ProtectorNet.NCE;

namespace ProtectorNet.WebServices.NotificationService
{
    public class QueryNotificationStyles : GenericPagedRequest<NotificationStyle>
    {
        public int? PartitionId { get; set; }
        public bool GlobalOnly { get; set; }
        public bool AdminOnly { get; set; }
        public bool? StyleOnly { get; set; }
    }
}
