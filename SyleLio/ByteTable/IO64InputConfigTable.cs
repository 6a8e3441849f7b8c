/*
 * Holds configuration rows for IO64 panel inputs and a collection that prepares and checks them.
 * Each row carries TargetedOutputs, a comma-separated list of output numbers. The collection's
 * data-taking constructors parse that list into the sorted byte list TargetsFormatted. The
 * collection orders rows by IndexOnPanel and reports an error when it holds more than 64 rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Settings for one input. Row-level validation returns no errors, so the only check shown is
    /// the collection's count limit.
    /// </summary>
    public class IO64InputConfigTable : IValidatableObject, ISupportDefaultValues
    {
        public int IndexOnPanel { get; set; }
        public int InputUsage { get; set; }
        public int InputActionCode { get; set; }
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
        public string TargetedOutputs { get; set; }
        public int? TimeZoneId { get; set; }
        public int? TimeZoneIndex { get; set; }
        public int? HolidayGroupId { get; set; }
        public int? GroupIndex { get; set; }
        public bool? UnconditionalPulse { get; set; }
        public List<byte> TargetsFormatted { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new();

            return results;
        }

        /// <summary>
        /// Defaults come from the shared DefaultsModelManager, not from this class.
        /// </summary>
        public void SetDefaults()
        {
            CommonActors.DefaultsModelManager.SetToDefaults(this);
        }
    }

    public class IO64InputConfigTableCollection : TableCollection<IO64InputConfigTable>
    {
        /// <summary>
        /// This constructor does not set TargetsFormatted on anything. Only the data-taking
        /// constructors below fill it.
        /// </summary>
        public IO64InputConfigTableCollection()
        {

        }
        public IO64InputConfigTableCollection(IEnumerable<IO64InputConfigTable> data) : base(data)
        {
            foreach(var input in data)
            input.TargetsFormatted = CalculateTargets(input);
        }

        public IO64InputConfigTableCollection(uint panelId, IEnumerable<IO64InputConfigTable> data) : base(data)
        {
            foreach(var input in data)
            input.TargetsFormatted = CalculateTargets(input);
        }

        /// <summary>
        /// A null or empty string gives an empty list. Otherwise each comma piece is trimmed and
        /// kept only if it parses as a byte from 0 to 255. Duplicates stay, and the result is
        /// sorted ascending, so "5, 2,x,300,2" gives 2, 2, 5.
        /// </summary>
        private List<byte> CalculateTargets(IO64InputConfigTable input){

            List<byte> targets = new ();

            if(string.IsNullOrEmpty(input.TargetedOutputs))
	            return targets;

            foreach (var item in input.TargetedOutputs.Split(',')){
                if(byte.TryParse(item.Trim(), out byte t))
                targets.Add(t);
            }

            return targets.OrderBy(a=>a).ToList();
        }

        public override IOrderedEnumerable<IO64InputConfigTable> AsOrdered()
        {

            // OrderBy is stable, so rows with equal IndexOnPanel keep their collection order.
            return this.OrderBy(a => a.IndexOnPanel);


        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new();

            // The limit is 64 entries. A collection of 65 rows yields one error whose message is
            // formatted with 64 and 65.
            if (Count > 64)
            {
                results.Add(new(string.Format(ByteTables.Input_MaximumConfigEntries, 64, Count)));
            }

            return results;
        }
    }
}
