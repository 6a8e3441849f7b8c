/*
 * Holds one device entry's settings (type, address, enabled flag and config index), checked
 * through DataAnnotations attributes whose messages come from the Validation resource class. The
 * object-level Validate adds no results, so only the attributes decide whether an entry is valid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{

    public class IO64DeviceConfigTable : IValidatableObject
    {


        /// <summary>
        /// New entries start enabled; without this line the bool would default to false.
        /// </summary>
        public IO64DeviceConfigTable()
        {
            this.Enabled = true;
        }




    

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {

            return new List<ValidationResult>();



        }




        [Required(ErrorMessageResourceName =
            nameof(Validation.AttributeRequired), ErrorMessageResourceType =
            typeof(Validation))]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Range is inclusive, so the addresses 0 through 7 pass and a value of 8 fails with the
        /// AttributeRange message.
        /// </summary>
        [Required(ErrorMessageResourceName =
            nameof(Validation.AttributeRequired), ErrorMessageResourceType =
            typeof(Validation))]
        [Range(0, 7, ErrorMessageResourceName =
            nameof(Validation.AttributeRange), ErrorMessageResourceType =
            typeof(Validation))]
        public byte DeviceAddress { get; set; }

        [Required(ErrorMessageResourceName =
            nameof(Validation.AttributeRequired), ErrorMessageResourceType =
            typeof(Validation))]
        public bool Enabled { get; set; }
        [Required(ErrorMessageResourceName =
            nameof(Validation.AttributeRequired), ErrorMessageResourceType =
            typeof(Validation))]
        public byte DeviceConfigIndex { get; set; }


    }                                                                         
}
