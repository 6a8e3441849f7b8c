/*
 * Carries the fields for creating a site, each checked by data-annotation attributes whose error
 * messages are looked up by resource name in the Validation resources.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using CommonValidators;

namespace ProtectorNet.WebServices.SitesService
{
    public class AddSite
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Description has no Required rule; when given, it is capped at 255 characters and barred
        /// from the listed symbols.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string TimeZone { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int PartitionId { get; set; }
    }
}
