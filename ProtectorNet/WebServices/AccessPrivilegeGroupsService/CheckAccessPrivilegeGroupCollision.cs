/*
 * Request body listing the access privilege group ids to check for collisions. The collection is
 * get-only and is created empty in the constructor, so it is never null.
 */
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public class CheckAccessPrivilegeGroupCollision
    {
        public CheckAccessPrivilegeGroupCollision()
        {
            AccessPrivilegeGroups = new List<int>();
        }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public ICollection<int> AccessPrivilegeGroups { get; }

    }
}
