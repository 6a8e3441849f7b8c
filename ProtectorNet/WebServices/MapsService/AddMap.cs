/*
 * Defines the body of the map creation request, whose attributes supply validation rules and
 * localized labels, descriptions and placeholders.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.NCE;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.MapsService
{
    #pragma warning disable 1591
    #region ControllerRequestClasses
    /// <summary>
    /// Attribute rules and Validate feed the model state that the controller checks first. The
    /// partition, site and image checks happen later in the controller.
    /// </summary>
    public class AddMap : IValidatableObject
    {
        /// <summary>
        /// Name must be 2 to 100 characters, and a null or missing value fails Required.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
        [StringLength(100, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
            ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Map_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Map_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Map_Name_Label), ResourceType = typeof(InputInfo))]
        public string Name { get; set; }
        /// <summary>
        /// Optional, but at most 255 characters when given.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
            ErrorMessageResourceType = typeof(Validation))]
        [Display(Name = nameof(InputInfo.Map_Description_Label), ResourceType = typeof(InputInfo))]
        public string Description { get; set; }
        /// <summary>
        /// Only presence is checked here. The controller decodes the content and rejects images
        /// that fail to decode or have a zero side.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
        public string ImageData { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Map_PartitionId_Description))]
        [Display(Name = nameof(InputInfo.Map_PartitionId_Label), ResourceType = typeof(InputInfo))]
        public int PartitionId { get; set; }
        /// <summary>
        /// Optional. When set, the controller requires the site to belong to PartitionId.
        /// </summary>
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Map_SiteId_Description))]
        [Display(Name = nameof(InputInfo.Map_SiteId_Label), ResourceType = typeof(InputInfo))]
        public int? SiteId { get; set; }
        /// <summary>
        /// Adds no cross-field rules: the list is always empty, so only the attributes produce
        /// errors.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext context)
        {
            return new List<ValidationResult>();
        }
    }

    #endregion ControllerRequestClasses
    #pragma warning restore 1591
}
