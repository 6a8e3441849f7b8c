/*
 * Defines a device configuration entry checked through data-annotation attributes, and a
 * collection of such entries that limits its size and orders them by device address. Each new
 * entry starts enabled, and an oversized collection yields a validation error rather than an
 * exception.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtectorNet.Config.Abstract;
using Microsoft.Extensions.Configuration;
using ProtectorNet.Utilities;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
	public class PRSDDeviceConfigTable : IValidatableObject
	{
		public PRSDDeviceConfigTable()
		{
			//default values
			Enabled = true;
		}

		/// <summary>
		/// Adds no rules beyond the attributes, so it always returns an empty list.
		/// </summary>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			return new List<ValidationResult>();
		}

		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
		public DeviceType DeviceType
		{
			get;
			set;
		}

		/// <summary>
		/// Range accepts addresses 0 through 7 inclusive.
		/// </summary>
		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
		[Range(0, 7, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Lang.Validation))]
		public byte DeviceAddress
		{
			get; set;
		}
		
		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
		public bool Enabled
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
		public byte DeviceConfigIndex
		{
			get;
			set;
		}
	}

	public class PRSDDeviceConfigTableCollection : TableCollection<PRSDDeviceConfigTable>
	{
		public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			var results = new List<ValidationResult>();

			// Sixteen entries pass, while seventeen produce one error whose message receives 16
			// and 17.
			if (Count > 16)
				results.Add(new ValidationResult(string.Format(Lang.ByteTables.Device_MaximumConfigEntries, 16, Count)));

			return results;
		}

		public override IOrderedEnumerable<PRSDDeviceConfigTable> AsOrdered()
		{
			// OrderBy is stable, so entries sharing an address keep their insertion order;
			// duplicate addresses are not rejected here.
			return this.OrderBy(a => a.DeviceAddress);
		}

		public PRSDDeviceConfigTableCollection() { }

		public PRSDDeviceConfigTableCollection(IEnumerable<PRSDDeviceConfigTable> data) : base(data) { }
	}

}
