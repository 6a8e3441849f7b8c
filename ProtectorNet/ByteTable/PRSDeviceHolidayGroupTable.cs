/*
 * Defines four holiday-group row types, one per device kind (input, output, floor and door), and a
 * collection that validates, sorts and seeds them. Each row carries the same key, customer, panel,
 * group slot, local slot, calendar date and time-zone fields, checked by data-annotation
 * attributes. The row types differ in the string HolidayGroupType returns, and the door row also
 * differs in whether TimeZoneIndex is required. The collection checks the rows against a single
 * PanelId, runs the rows' own validation, and sorts by type string, then slots, then date. Its
 * panel-id constructor appends a default row for any type the given data lacks.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
	/// <summary>
	/// Input holiday-group row; all field rules come from the attributes below, since its Validate
	/// adds nothing.
	/// </summary>
	[DataContract]
	public class PRSInputHolidayGroupTable : IPRSDeviceHolidayGroupTable, IValidatableObject
	{
		/// <summary>
		/// Returns a new, empty list every time, so validating this object yields only the
		/// attribute results.
		/// </summary>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> result = new List<ValidationResult>();

			return result;
		}

		/// <summary>
		/// Fixed discriminator string. The collection sorts on it and matches it literally when
		/// seeding default rows, so renaming it changes both.
		/// </summary>
		public string HolidayGroupType => "Input";

		[DataMember]
		[Key]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Id { get; set; }

		/// <summary>
		/// A minimum of 1 means zero or a negative customer id fails range validation.
		/// </summary>
		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int CustomerId { get; set; }

		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int PanelId { get; set; }

		/// <summary>
		/// Range 0 to 7 allows eight group slots. The double bounds still compare the int value, so
		/// 8 fails and 7 passes.
		/// </summary>
		[Range(0d, 7d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int GroupIndex { get; set; }

		/// <summary>
		/// Range 0 to 49 allows fifty local slots within a group.
		/// </summary>
		[Range(0d, 49d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int LocalIndex { get; set; }

		/// <summary>
		/// Year, Month and Date are range-checked separately. Nothing here ties Date to Month or
		/// Year, so Month 2 with Date 30 passes every attribute.
		/// </summary>
		[Range(2000, 2099, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Year { get; set; }

		[Range(1, 12, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Month { get; set; }

		[Range(1, 31, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Date { get; set; }

		/// <summary>
		/// Nullable, so Required reports an error when it is null. When a value is present, Range
		/// limits it to 0 through 49.
		/// </summary>
		[Range(0d, 49d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int? TimeZoneIndex { get; set; }
	}

	/// <summary>
	/// Output row; its fields and attributes match the input row, and only HolidayGroupType
	/// differs.
	/// </summary>
	[DataContract]
	public class PRSOutputHolidayGroupTable : IPRSDeviceHolidayGroupTable, IValidatableObject
	{
		/// <summary>
		/// Always returns an empty list, so only the attributes constrain this row.
		/// </summary>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> result = new List<ValidationResult>();

			return result;
		}

		public string HolidayGroupType => "Output";

		[DataMember]
		[Key]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Id { get; set; }

		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int CustomerId { get; set; }

		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int PanelId { get; set; }

		[Range(0d, 7d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int GroupIndex { get; set; }

		[Range(0d, 49d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int LocalIndex { get; set; }

		[Range(2000, 2099, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Year { get; set; }

		[Range(1, 12, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Month { get; set; }

		[Range(1, 31, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Date { get; set; }

		[Range(0d, 49d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int? TimeZoneIndex { get; set; }
	}

	/// <summary>
	/// Floor row; its fields and attributes match the input row, and only HolidayGroupType differs.
	/// </summary>
	[DataContract]
	public class PRSFloorHolidayGroupTable : IPRSDeviceHolidayGroupTable, IValidatableObject
	{
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> result = new List<ValidationResult>();

			return result;
		}

		public string HolidayGroupType => "Floor";

		[DataMember]
		[Key]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Id { get; set; }

		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int CustomerId { get; set; }

		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int PanelId { get; set; }

		[Range(0d, 7d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int GroupIndex { get; set; }

		[Range(0d, 49d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int LocalIndex { get; set; }

		[Range(2000, 2099, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Year { get; set; }

		[Range(1, 12, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Month { get; set; }

		[Range(1, 31, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Date { get; set; }

		[Range(0d, 49d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int? TimeZoneIndex { get; set; }
	}

	/// <summary>
	/// Door row; it matches the other rows except that TimeZoneIndex carries no Required attribute.
	/// </summary>
	[DataContract]
	public class PRSDoorHolidayGroupTable : IPRSDeviceHolidayGroupTable, IValidatableObject
	{
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> result = new List<ValidationResult>();

			return result;
		}

		public string HolidayGroupType => "Door";

		[DataMember]
		[Key]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Id { get; set; }

		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int CustomerId { get; set; }

		[DataMember]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int PanelId { get; set; }

		[Range(0d, 7d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int GroupIndex { get; set; }

		[Range(0d, 49d)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int LocalIndex { get; set; }

		[Range(2000, 2099, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Year { get; set; }

		[Range(1, 12, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Month { get; set; }

		[Range(1, 31, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int Date { get; set; }

		/// <summary>
		/// With no Required, a null here passes, because a range check treats null as valid. A
		/// present value must still be 0 to 49.
		/// </summary>
		[Range(0d, 49d)]
		public int? TimeZoneIndex { get; set; }
	}

	/// <summary>
	/// Holds rows of all four types in one list, exposed through the shared interface.
	/// </summary>
	public class PRSDeviceHolidayGroupTableCollection : TableCollection<IPRSDeviceHolidayGroupTable>
	{
		/// <summary>
		/// Builds the collection's result list in two steps: a PanelId consistency check across
		/// rows, then the results from the child rows.
		/// </summary>
		public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> resultList = new List<ValidationResult>();

			// The first row's PanelId is the expected value. The Count guard avoids indexing an
			// empty collection, where 0 is passed instead.
			resultList.Add(ValidateColumnShouldbeConsistent(nameof(IPRSDeviceHolidayGroupTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));

			// Appended after the consistency result, so that result always comes first in the
			// list.
			resultList.AddRange(ValidateChildObjects());

			return resultList;
		}

		/// <summary>
		/// Default string ordering on the type puts Door, Floor, Input and Output in that order.
		/// Within a type, rows sort by GroupIndex, then LocalIndex, then Year, Month and Date. For
		/// example, Door 0/1 comes before Door 1/0, which comes before Floor 0/0.
		/// </summary>
		public override IOrderedEnumerable<IPRSDeviceHolidayGroupTable> AsOrdered()
		{
			return this.OrderBy(a => a.HolidayGroupType).ThenBy(a => a.GroupIndex).ThenBy(a => a.LocalIndex).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
		}

		/// <summary>
		/// Adds no default rows; it only relies on the base constructor.
		/// </summary>
		public PRSDeviceHolidayGroupTableCollection() : base()
		{

		}

		/// <summary>
		/// Takes the given rows as they are and seeds no defaults.
		/// </summary>
		public PRSDeviceHolidayGroupTableCollection(IEnumerable<IPRSDeviceHolidayGroupTable> data) : base(data)
		{
		}

		/// <summary>
		/// After the base takes the data, adds at most one default row per missing type, in the
		/// order Door, Floor, Input, Output. Each default is slot 0/0 on 1 January 2009 with
		/// TimeZoneIndex 0; Id and CustomerId are not set. The uint panel id is cast unchecked, so
		/// a value above int.MaxValue becomes negative (4294967295 becomes -1).
		/// </summary>
		public PRSDeviceHolidayGroupTableCollection(uint panelId, IEnumerable<IPRSDeviceHolidayGroupTable> data) : base(data)
		{
			// Checks presence by type string only, so any existing door row, even one with several
			// duplicates, prevents the default.
			if (!Data.Where(a => a.HolidayGroupType == "Door").Any())
				Data.Add(new PRSDoorHolidayGroupTable()
				{
					PanelId = (int)panelId,
					GroupIndex = 0,
					LocalIndex = 0,
					Date = 1,
					Month = 1,
					Year = 2009,
					TimeZoneIndex = 0
				});

			// Same presence check and default values for the floor type.
			if (!Data.Where(a => a.HolidayGroupType == "Floor").Any())
				Data.Add(new PRSFloorHolidayGroupTable()
				{
					PanelId = (int)panelId,
					GroupIndex = 0,
					LocalIndex = 0,
					Date = 1,
					Month = 1,
					Year = 2009,
					TimeZoneIndex = 0
				});

			// Same presence check and default values for the input type.
			if (!Data.Where(a => a.HolidayGroupType == "Input").Any())
				Data.Add(new PRSInputHolidayGroupTable()
				{
					PanelId = (int)panelId,
					GroupIndex = 0,
					LocalIndex = 0,
					Date = 1,
					Month = 1,
					Year = 2009,
					TimeZoneIndex = 0
				});

			// Same presence check and default values for the output type. After this step every
			// type has at least one row.
			if (!Data.Where(a => a.HolidayGroupType == "Output").Any())
				Data.Add(new PRSOutputHolidayGroupTable()
				{
					PanelId = (int)panelId,
					GroupIndex = 0,
					LocalIndex = 0,
					Date = 1,
					Month = 1,
					Year = 2009,
					TimeZoneIndex = 0
				});
		}
	}
}
