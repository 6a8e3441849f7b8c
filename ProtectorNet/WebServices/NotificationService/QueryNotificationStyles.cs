/*
 * Carries the inherited paging parameters over NotificationStyle, plus optional filters for a
 * notification style query.
 */
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    public class QueryNotificationStyles : GenericPagedRequest<NotificationStyle>
    {
        public int? PartitionId { get; set; }
        public bool GlobalOnly { get; set; } = false;
        public bool AdminOnly { get; set; } = false;
        /// <summary>
        /// Nullable, so a request can leave it unset, which differs from false.
        /// </summary>
        public bool? StyleOnly { get; set; }
    }
}
