using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PartitionsService
{
    /// <summary>
    /// Adding a new partition
    /// </summary>

    public class AddPartition
    {

        /// <summary>
        /// Requests that omit EnableAutoUpdate keep it true, because the constructor runs before
        /// the body's values are applied.
        /// </summary>
        public AddPartition()
        {
            // A body that sets this to false still overrides the default.
            EnableAutoUpdate = true;
        }

        /// <summary>
        /// Partition name
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        // case #2949 Forbid user using certain special characters (?#$%^&*@!<>+=\/;"~,) in partition names
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [StringLength(255, MinimumLength = 4, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(InputInfo), ("Partition_Name_Description"))]
        [PlaceHolder(typeof(InputInfo), ("Partition_Name_PlaceHolder"))]
        [Display(Name = ("Partition_Name_Label"), ResourceType = typeof(InputInfo))]
        public string Name { get; set; }

                /// <summary>
        /// Partition description
        /// </summary>
        // case #2949 Forbid user using certain special characters (?#$%^&*@!<>+=\/;"~) in partition descriptions
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(InputInfo), ("Partition_Description_Description"))]
        [PlaceHolder(typeof(InputInfo), ("Partition_Description_PlaceHolder"))]
        [Display(Name = ("Partition_Description_Label"), ResourceType = typeof(InputInfo))]
        public string Description { get; set; }


        /// <summary>
        /// Get or set a value indicating whether to automatically update or install the
        /// client application in online mode.
        /// </summary>
        public bool EnableAutoUpdate { get; set; }

    }

}
