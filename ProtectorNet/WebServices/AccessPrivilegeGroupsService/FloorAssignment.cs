/*
 * FloorAssignment pairs a floor id with a time zone id and is the item type of
 * AddAccessPrivilegeGroup.Floors. FloorAssignmentInfo carries the same time zone id along with the
 * floor's name, id, parent name, elevator and parent panel.
 */
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public class FloorAssignment
    {
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int TimeZoneId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int FloorId { get; set; }
    }

    /// <summary>
    /// This type has no validation attributes and only carries data.
    /// </summary>
    public class FloorAssignmentInfo
    {
        public int TimeZoneId { get; set; }

        public string Name { get; set; }
        public int Id { get; set; }
        public string ParentName { get; set; }
        public int ElevatorId { get; set; }
        public int ParentPanelId { get; set; }
    }
}
