/*
 * Carries an edit to a floor one-time schedule: a name, a description, the floors, the date pairs,
 * and optional group and record ids. The data-annotation attributes check the name and
 * description, and the Validation and InputInfo resources supply their messages, labels,
 * placeholders and help text. The class itself has no logic.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using LinqKit;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class EditFloorOTRTimeZones
    {
        /// <summary>
        /// Name is nullable and has no Required, so StringLength lets a missing name through. A
        /// name that is present must be 2 to 60 characters and contain none of the listed symbols,
        /// the comma included.
        /// </summary>
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Name_Description")]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Name_PlaceHolder")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = "OneTimeRunTimeZone_Name_Label")]
        public string? Name { get; set; }

        /// <summary>
        /// Description allows up to 255 characters with no minimum and, unlike Name, may contain
        /// commas.
        /// </summary>
        [StringLength(255, ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Description_Description")]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Description_PlaceHolder")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = "OneTimeRunTimeZone_Description_Label")]
        public string? Description { get; set; }

        /// <summary>
        /// Required rejects only a null list, so the empty list set here passes validation.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [System.ComponentModel.Description("List of Associated Floors")]
        public List<FloorSelections> Floors { get; set; } = new List<FloorSelections>();
        public List<DatePair> Dates { get; set; } = new List<DatePair>();
        /// <summary>
        /// Both ids are nullable, so a request may omit either one.
        /// </summary>
        public Guid? GroupId { get; set; } = null;

        public int? Id { get; set; }
    }
}
