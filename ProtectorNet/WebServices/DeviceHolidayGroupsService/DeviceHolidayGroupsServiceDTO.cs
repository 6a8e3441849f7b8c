/*
 * Defines request and response shapes for device holiday groups, with data-annotation rules that
 * reject bad names and descriptions during model validation, before any service code runs.
 */
using CommonValidators;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    public class AddDeviceHolidayGroup
    {
        /// <summary>
        /// Name must be present, 2 to 60 characters long, and free of every listed symbol. The
        /// Description list below differs only in that it allows '~' and ','.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"' })]
        public string Description { get; set; }

        /// <summary>
        /// Required rejects only a null array, so an empty PartitionIds array still passes
        /// validation.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        public int[] PartitionIds { get; set; }
    }

    public class DeviceHolidayGroupMember
    {
        public string Type { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public string Parent { get; set; }
    }

    /// <summary>
    /// Adds an optional default group id to the generic update request. It stays null when the
    /// client leaves it out.
    /// </summary>
    public class UpdateDeviceHolidayGroup : GenericUpdateRequest
    {
        public int? DefaultGroupId { get; set; }
    }
}
