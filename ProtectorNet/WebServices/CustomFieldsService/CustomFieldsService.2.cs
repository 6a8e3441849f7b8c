/*
 * Defines the request and response types for a custom-fields web service: a filtered query that
 * returns a user's id with that user's custom fields, and requests to add a field, add or delete a
 * dropdown option, and move a field to a new position. Data annotation attributes validate the add
 * and sort requests. Their error messages come from the Validation resource type, looked up by the
 * names of its members.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.CustomFieldsService
{

    public class QueryCustomFieldsForUser
    {
        [Description("Custom Filter")]
        public string Filter { get; set; }
    }

    public class QueryCustomFieldsForUserResponse
    {
        /// <summary>
        /// This is nullable, so a response can carry results without naming a user.
        /// </summary>
        [Description("Users Id")]
        public int? UserId { get; set; }

        [Description("Custom Field Results")]
        public List<UserCustomField> Results { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }

    public class UserCustomField
    {
        [Description("Unique name of the custom field")]
        public string Name { get; set; }

        [Description("Value of the custom field")]
        public string Value { get; set; }

        [Description("Whether field is required to be filled in")]
        public bool Mandatory { get; set; }
        [Description("Type of field to be shown to user")]
        public UserDescriptionType Type { get; set; }

        [Description("Regex string to validate input")]
        public string FormatString { get; set; }

        /// <summary>
        /// Each option is a UserDescriptionFieldOption object, while AddCustomField takes its
        /// options as plain strings.
        /// </summary>
        [Description("List of options to be selected from dropdown")]
        public List<UserDescriptionFieldOption> FieldOptions { get; set; }

        [Description("LDAP field that will be monitored to populate custom field")]
        public string MappedToLDAPField { get; set; }

        public bool AppearsInMonitoring { get; set; }
        public bool AppearsInUsersPage { get; set; }

    }

    public class AddCustomField
    {
        /// <summary>
        /// A name must be present and at most 60 characters long, so a 61-character name fails. The
        /// third attribute hands MayNotContainValidator a list of characters, where backslash and
        /// double quote are written as escaped char literals.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public string Name { get; set; }
        public bool Mandatory { get; set; }
        public bool AppearsInMonitoring { get; set; }
        public bool AppearsInUsersPage { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public UserDescriptionType Type { get; set; }
        public string FormatString { get; set; }
        /// <summary>
        /// Options are sent as plain strings here, while the query response returns each option as
        /// a UserDescriptionFieldOption.
        /// </summary>
        public List<string> Options { get; set; }
    }

    public class AddCustomFieldOption
    {
        /// <summary>
        /// Because int cannot be null, Required accepts any value here, including 0 when Id is
        /// omitted.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }
        /// <summary>
        /// An option name must be present and at most 256 characters long, which is longer than the
        /// 60 allowed for a field name.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(256, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        public string Name { get; set; }
    }

    public class DeleteCustomFieldOption
    {
        public int Id { get; set; }
    }

    public class SortCustomField
    {
        /// <summary>
        /// As with AddCustomFieldOption, Required on these int properties accepts any value,
        /// including 0.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int Index { get; set; }
    }

}
