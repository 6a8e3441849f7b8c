/*
 * Declares what adding a door needs: name and description, time zone and holiday group ids, the
 * parent panel, optional inside and outside reader settings, and a validation method.
 */
using System.Collections.Generic;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Required base interface for a door.
    /// </summary>
    public interface IAddDoor
    {
        /// <summary>
        /// Declared as a byte, so only values 0 to 255 fit.
        /// </summary>
        byte AperioAddress { get; set; }
        string? Description { get; set; }
        int DoorTimeZoneId { get; set; }
        int HolidayTimeZoneGroupId { get; set; }
        /// <summary>
        /// The index of the attached reader on the panel.
        /// </summary>
        int? IndexOnPanel { get; set; }
        /// <summary>
        /// Matches the signature of IValidatableObject.Validate, so an implementing class can
        /// satisfy both with one method.
        /// </summary>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext);
        string? InsideReaderDescription { get; set; }
        int? InsideReaderIndexOnPanel { get; set; }
        int? InsideReaderOSDPAddress { get; set; }
        string? InsideReaderName { get; set; }
        string? Name { get; set; }
        string? OutsideReaderDescription { get; set; }
        /// <summary>
        /// Only the outside reader has an enabled flag; the inside reader has none.
        /// </summary>
        bool OutsideReaderEnabled { get; set; }
        int? OutsideReaderIndexOnPanel { get; set; }
        int? OutsideReaderOSDPAddress { get; set; }
        string? OutsideReaderName { get; set; }
        int ParentPanelId { get; set; }
    }
}
