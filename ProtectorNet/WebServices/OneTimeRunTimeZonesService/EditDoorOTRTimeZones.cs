/*
 * Carries an edit to a door one-time schedule. Its name and description follow the same attribute
 * rules and localized resources as the floor edit request, and it adds the door selections, date
 * pairs, and optional group and record ids. Only the attributes do any checking.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using CommonValidators;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class EditDoorOTRTimeZones
    {
        /// <summary>
        /// A null name passes StringLength. A name that is present needs 2 to 60 characters and
        /// none of the listed symbols, the comma included.
        /// </summary>
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Name_Description")]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Name_PlaceHolder")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = "OneTimeRunTimeZone_Name_Label")]
        public string? Name { get; set; }

        /// <summary>
        /// Up to 255 characters with no minimum; commas are allowed here but not in Name.
        /// </summary>
        [StringLength(255, ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Description_Description")]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Description_PlaceHolder")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = "OneTimeRunTimeZone_Description_Label")]
        public string? Description { get; set; }


        /// <summary>
        /// Required fails only when Doors is null, so an empty list passes.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [System.ComponentModel.Description("List of Associated Floors")]
        public List<DoorSelections> Doors { get; set; } = new List<DoorSelections>();
        public List<DatePair> Dates { get; set; } = new List<DatePair>();
        /// <summary>
        /// Stays null when omitted, the same as the floor request's explicit null.
        /// </summary>
        public Guid? GroupId { get; set; }

        public int? Id { get; set; }
    }
}
