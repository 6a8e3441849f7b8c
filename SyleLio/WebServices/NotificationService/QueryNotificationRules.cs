/*
 * Paged NotificationRule query request that adds a recipient id to the inherited paging fields.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.NotificationService;

public class QueryNotificationRules : GenericPagedRequest<NotificationRule>
{
    public String RecipientId { get; set; }
}
