/*
 * Request body for creating an access privilege group. Data annotations limit the name and
 * description and mark the group type, holiday group and partition as required. The reader, floor
 * and user collections are get-only and are created in the constructor, so they are never null and
 * start empty. Validate adds the checks that apply only to LDAP-sourced groups.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Exceptions;
using ProtectorNet.WebAPI.Documentation.Abstract.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CommonValidators=ProtectorNet.CommonValidators.Validators;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public class AddAccessPrivilegeGroup : IValidatableObject
    {
        /// <summary>
        /// The lists are created here because their properties have no setter.
        /// </summary>
        public AddAccessPrivilegeGroup()
        {
            Readers = new List<ReaderAssignment>();
            Floors = new List<FloorAssignment>();
            Users = new List<int>();
        }

        /// <summary>
        /// Name must be 2 to 60 characters long and may not contain any of the listed characters,
        /// which include the comma.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public string Name { get; set; }

        /// <summary>
        /// Description is optional and may be up to 255 characters. Unlike Name, its forbidden set
        /// leaves out the comma, so commas are allowed.
        /// </summary>
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [DataMember]
        public string Description { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public ObjectSource GroupType { get; set; }

        [DisplayName("Holiday Group")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int HolidayTimeZoneGroupId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int PartitionId { get; set; }

        public List<ReaderAssignment> Readers { get; }

        public List<FloorAssignment> Floors { get; }

        public List<int> Users { get; }

        /// <summary>
        /// Guid.Empty counts as missing when Validate checks an LDAP group.
        /// </summary>
        public Guid LDAPGroupId { get; set; }

        public string LDAPGroupPath { get; set; }

        public DateTime? StartedOn { get; set; }

        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Only GroupType LDAP adds results: it requires a non-empty LDAPGroupPath and a non-empty
        /// LDAPGroupId. For example, an LDAP group with a path but an empty Guid yields one result,
        /// tied to LDAPGroupId. Any other group type returns an empty list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if (GroupType == ObjectSource.LDAP)
            {
                if (string.IsNullOrEmpty(LDAPGroupPath))
                    results.Add(new ValidationResult(Validation.APGRequireGroupPath, new[] { "LDAPGroupPath" }));

                if (LDAPGroupId == Guid.Empty)
                    results.Add(new ValidationResult(Validation.APGRequireGroupId, new[] { "LDAPGroupId" }));
            }

            return results;
        }
    }
}
