/*
 * Response for group creation. It extends GenericAddResponse with an LDAPRefreshNeeded flag.
 */
using Microsoft.AspNetCore.Http;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Responses;
using ProtectorNet.WebAPI.Documentation.Abstract.Attributes;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public class AddAccessPrivilegeGroupResponse : GenericAddResponse
    {
        public bool LDAPRefreshNeeded { get; set; }
    }
}
