/*
 * ReaderAssignment pairs a reader id with a time zone id and is the item type of
 * AddAccessPrivilegeGroup.Readers. ReaderAssignmentInfo holds the time zone id together with the
 * reader's name, id, parent name, parent panel and door, and has no validation attributes.
 */
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Exceptions;
using ProtectorNet.WebAPI.Common.Responses;
using ProtectorNet.WebAPI.Documentation.Abstract.Attributes;
using ProtectorNet.WebAPI.Documentation.Abstract.Exceptions;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public class ReaderAssignment
    {
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int TimeZoneId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int ReaderId { get; set; }


    }

    /// <summary>
    /// The reader is identified here by Id rather than ReaderId, and this type adds descriptive
    /// fields for display.
    /// </summary>
    public class ReaderAssignmentInfo 
    {
        public int TimeZoneId { get; set; }

        public string Name { get; set; }
        public int Id { get; set; }
        public string ParentName { get; set; }
        public int ParentPanelId { get; set; }
        public int DoorId { get; set; }    
    }
}
