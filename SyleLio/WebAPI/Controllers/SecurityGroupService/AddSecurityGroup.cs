/*
 * Carries a security group's name and description, checked by data-annotation attributes, along
 * with a list of integers and a nested privilege map; the class has no behaviour beyond these
 * settable properties.
 */
using System.Collections.Generic;
using CommonValidators;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.SecurityGroupService
{
    public class AddSecurityGroup
    {
        /// <summary>
        /// Required rejects a null or empty Name and StringLength caps it at 60 characters, with
        /// messages taken from the Validation resource type; this forbidden-character list includes
        /// the comma, which Description's list lacks.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Since Description has no Required attribute, the standard StringLength check lets a null
        /// value through; the limit here is 255 characters.
        /// </summary>
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Description { get; set; }

        public List<int> Members { get; set; }

        public Dictionary<Db.Permissions, Dictionary<int, WebServices.AdministratorService.PermissionPrivilege>> Privileges { get; set; }

        public AddSecurityGroup()
        {

        }
    }
}
