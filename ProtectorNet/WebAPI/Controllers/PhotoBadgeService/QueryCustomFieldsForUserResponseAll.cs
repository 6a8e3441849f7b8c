/*
 * The answer of GET /api/Users/CustomFields/all[/{id}]: every custom field of the customer.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class QueryCustomFieldsForUserResponseAll
    {
        public List<UserCustomFieldAll> Results { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }
}
