/*
 * Holds the configuration record for one panel input and a collection that orders inputs by
 * IndexOnPanel and allows at most 64 of them. The record adds no checks of its own and takes its
 * starting values through SetDefaults.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// IndexOnPanel sets the record's place in the collection's AsOrdered order.
    /// </summary>
    public class PRSInputConfigTable : IValidatableObject, ISupportDefaultValues
    {
        #region Implementation of IValidatableObject

        public int IndexOnPanel { get; set; }
        public int InputUsage { get; set; }
        public bool IsSupervised { get; set; }
        public bool IsInverted { get; set; }
        public bool DoNotReportEvents { get; set; }
        public int ParentPanelId { get; set; }
        public int CustomerId { get; set; }

        public string Name { get; set; }
        public int? DetectionTime { get; set; }
        public int? Delay { get; set; }
        public int? Duration { get; set; }
        public bool ReportStart { get; set; }
        public bool ReportEnd { get; set; }
        public int? TimeZoneId { get; set; }
        public int? TimeZoneIndex { get; set; }
        public int? HolidayGroupId { get; set; }
        public int? GroupIndex { get; set; }
        public bool? UnconditionalPulse { get; set; }
        public int ActionType { get; set; }
        public int Target { get; set; }
        public int Condition { get; set; }
        public int Param1 { get; set; }
        public int Param2 { get; set; }
        public int ConditionTarget { get; set; }


        public int? DoorIndex { get; set; }
        public int? OnActionId { get; set; }
        public int? OffActionId { get; set; }
        public int? LinkedIOIndex { get; set; }
        public bool SoftwareInput { get; set; }
        public bool SoftwareInputInitValue { get; set; }
        public bool UseLinkedInput { get; set; }
        public bool UseLinkedRelay { get; set; }
        
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        #endregion

        /// <summary>
        /// Passes this instance to DefaultsModelManager.SetToDefaults to meet
        /// ISupportDefaultValues.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }

    public class PRSInputConfigTableCollection : TableCollection<PRSInputConfigTable>
    {
        #region Constructors

        public PRSInputConfigTableCollection()
        {
        }

        public PRSInputConfigTableCollection(IEnumerable<PRSInputConfigTable> data)
            : base(data)
        {
        }
        /// <summary>
        /// panelId is not used; this behaves the same as the data-only constructor.
        /// </summary>
        public PRSInputConfigTableCollection(uint panelId, IEnumerable<PRSInputConfigTable> data)
            : base(data)
        {
        }

        #endregion
        public override IOrderedEnumerable<PRSInputConfigTable> AsOrdered()
        {
            // Sorted by IndexOnPanel only; because OrderBy is stable, entries with equal indexes
            // keep their input order.
            return this.OrderBy(a => a.IndexOnPanel);
        }
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            // More than 64 entries adds one error giving the limit and the actual count; 64 or
            // fewer adds nothing, so an empty list means valid.
            if (Count> 64) results.Add(new ValidationResult(string.Format(ByteTables.Input_MaximumConfigEntries, 64,Count)));
            return results;
        }

    }

}
