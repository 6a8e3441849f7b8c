/*
 * Request body for creating an action plan, checked by data-annotation attributes before use: the
 * plan type must be a defined ActionPlanType, and the name is required, at most 120 characters and
 * free of a fixed set of symbols.
 */
using System.ComponentModel.DataAnnotations;

using CommonValidators;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.Lang;


namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Name rejects commas along with the other listed symbols, but Description allows commas and
    /// has no Required or length check. PartitionId and HighSecurity are non-nullable, so an
    /// omitted value binds as 0 or false.
    /// </summary>
    public class AddActionPlanRequest
    {
        /// <summary>
        /// Plan Type
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(ActionPlanType))]
        public ActionPlanType PlanType { get; set; }

        /// <summary>
        /// Plan Name
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(120, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Plan description
        /// </summary>
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }

        /// <summary>
        /// PartitionId
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int PartitionId { get; set; }

        /// <summary>
        /// Whether this plan is in high security mode
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool HighSecurity { get; set; }
    } // end of AddActionPlanRequest class
} // end of WebServices.LinkingService namespace
