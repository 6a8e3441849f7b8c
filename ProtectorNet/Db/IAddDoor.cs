/*
 * Contract for the input needed to add a door: name, description, parent panel, door time zone and
 * holiday group ids, and optional inside and outside reader settings with panel indexes and OSDP
 * addresses.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    public interface IAddDoor
    {
        byte AperioAddress { get; set; }
        string Description { get; set; }
        int DoorTimeZoneId { get; set; }
        int HolidayTimeZoneGroupId { get; set; }
        int? IndexOnPanel { get; set; }
        string InsideReaderDescription { get; set; }
        int? InsideReaderIndexOnPanel { get; set; }
        int? InsideReaderOSDPAddress { get; set; }
        string InsideReaderName { get; set; }
        string Name { get; set; }
        string OutsideReaderDescription { get; set; }
        bool OutsideReaderEnabled { get; set; }
        int? OutsideReaderIndexOnPanel { get; set; }
        int? OutsideReaderOSDPAddress { get; set; }
        string OutsideReaderName { get; set; }
        int ParentPanelId { get; set; }

        /// <summary>
        /// This has the same signature as IValidatableObject.Validate, so an implementing class can
        /// serve both with one method.
        /// </summary>
        IEnumerable<ValidationResult> Validate(ValidationContext validationContext);
    }    
}
