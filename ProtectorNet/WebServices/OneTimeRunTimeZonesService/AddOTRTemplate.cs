/*
 * Is the base request for adding a reusable one-time schedule template. The door and floor
 * variants add their selection lists, and the update variants add an Id on top of those. As a
 * result, the name, description, Global flag, dates and partition validate the same way in all
 * four requests.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using LinqKit;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class AddOTRTemplate
    {
        /// <summary>
        /// Same rules as the edit requests: null is allowed, otherwise 2 to 60 characters with none
        /// of the listed symbols, the comma included.
        /// </summary>
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Name_Description")]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Name_PlaceHolder")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = "OneTimeRunTimeZone_Name_Label")]
        public string? Name { get; set; }


        public bool Global { get; set; }


        /// <summary>
        /// Up to 255 characters; commas are allowed here, unlike in Name.
        /// </summary>
        [StringLength(255, ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Description_Description")]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), "OneTimeRunTimeZone_Description_PlaceHolder")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = "OneTimeRunTimeZone_Description_Label")]
        public string? Description { get; set; }

        public List<DatePair> Dates { get; set; } = new List<DatePair>();
        /// <summary>
        /// Keeps partition 1 when the request body leaves it out.
        /// </summary>
        public int PartitionId { get; set; } = 1;
    }
}
