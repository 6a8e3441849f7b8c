/*
 * Result of a collision check: a message, and the reader ids it concerns. The two-argument
 * constructor replaces the default empty list with the list passed in, keeping that same instance.
 * The message-only constructor leaves the empty list in place.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Exceptions;
using ProtectorNet.WebAPI.Common.Responses;
using ProtectorNet.WebAPI.Documentation.Abstract.Attributes;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public class CheckAccessPrivilegeGroupCollisionResponse  
    {
        public string Message { get; set; }

        public ICollection<int> ReaderId { get; } = new List<int>();
        public CheckAccessPrivilegeGroupCollisionResponse(List<int> readerIds, string message)
        {
            // Because the passed list is stored rather than copied, passing null leaves ReaderId
            // null.
            ReaderId = readerIds;
            Message = message;
        }

        public CheckAccessPrivilegeGroupCollisionResponse(string message)
        {
            Message = message;
        }
    }
}
