/*
 * Defines the request and response shapes for managing extra user fields: adding a field with
 * optional dropdown options, adding one option, querying a user's field values, moving a field to
 * a new index and deleting an option. Checks are declared as attributes, and the Required and
 * StringLength attributes look up their error messages by resource name on the Validation type.
 * The query response nests UserCustomField entries, each with its own option list, alongside a
 * ResponseStatus. The classes hold only data and share no state.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.CustomFieldsService {
    
    #region Add Custom Field
    public class AddCustomField {
        /// <summary>
        /// Name must be present and at most 60 characters long. StringLength sets only a maximum,
        /// so a 60-character name passes and a 61-character one fails. The third attribute receives
        /// the listed characters, including backslash, double quote and comma.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
        public string Name { get; set; }
        public bool Mandatory { get; set; }
        public bool AppearsInMonitoring { get; set; }
        public bool AppearsInUsersPage { get; set; }
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public UserDescriptionType Type { get; set; }
        public string FormatString { get; set; }
        public List<string> Options { get; set; }
        /// <summary>
        /// PartitionId has no validation attribute, so a request may leave it out and it stays
        /// null.
        /// </summary>
        public int? PartitionId { get; set; }

    }
    #endregion

    #region Add Custom Field Option
    public class AddCustomFieldOption {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }
        /// <summary>
        /// Option names allow up to 256 characters, a wider limit than the 60 allowed for a field
        /// name.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(256, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Name { get; set; }
    }
    #endregion

    #region Query Custom Fields
    public class QueryCustomFieldsForUser {
        [Description("Custom Filter")]
        public string Filter { get; set; }
        /// <summary>
        /// Unlike the single nullable id in AddCustomField, this is a list, and it has no
        /// validation attribute.
        /// </summary>
        public List<int> PartitionId { get; set; }
    }

    public class QueryCustomFieldsForUserResponse {
        [Description("Users Id")]
        public int? UserId { get; set; }
        [Description("Custom Field Results")]
        public List<UserCustomField> Results { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion

    #region Sort Custom Field
    public class SortCustomField {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Index { get; set; }
    }
    #endregion

    #region Custom Field Response
    public class UserCustomField {
        public int Id { get; set; }
        /// <summary>
        /// Description attributes only attach text to members and enforce nothing. Nothing in this
        /// class checks Value against FormatString or FieldOptions.
        /// </summary>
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

        [Description("List of options to be selected from dropdown")]
        public List<UserDescriptionFieldOption> FieldOptions { get; set; }

        [Description("LDAP field that will be monitored to populate custom field")]
        public string MappedToLDAPField { get; set; }

        [Description("EntraID field that will be monitored to populate custom field")]
        public string MappedToEntraIDField { get; set; }

        public bool AppearsInMonitoring { get; set; }
        public bool AppearsInUsersPage { get; set; }

    }
    #endregion
    
    #region Delete Custom Field Option
    public class DeleteCustomFieldOption {
        /// <summary>
        /// Id has no validation attribute, so an id left out of a request keeps the int default of
        /// 0.
        /// </summary>
        public int Id { get; set; }
    }
    #endregion
}
