using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class PRSActionTable : IValidatableObject
    {
        /// <summary>
        /// An entry reports no errors of its own, so the collection's child validation adds nothing
        /// for it; checks on ranges or on LinkedActionIndex would need to be added here.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// Id is the table key that the collection sorts by.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        /// <summary>
        /// Improper name (ActionIndex), but kept for compatability with legacy code.
        /// This is purely a 'priority' index and not an action-specific parameter (use 'Param' for that).
        /// </summary>
        public int ActionIndex { get; set; }

        /// <summary>
        /// The action type to be invoked.
        /// </summary>
        public PanelActionCode ActionType { get; set; }

        /// <summary>
        /// Condition has no doc comment; ConditionTarget depends on it and on the panel object
        /// type.
        /// </summary>
        public PanelActionCondition Condition { get; set; }

        /// <summary>
        /// Purpose depends on action type and panel object type.
        /// </summary>
        public int? Target { get; set; }

        /// <summary>
        /// Purpose depends on action type.
        /// </summary>
        public int? Param1 { get; set; }

        /// <summary>
        /// Purpose depends on action type.
        /// </summary>
        public int? Param2 { get; set; }

        /// <summary>
        /// Purpose depends on condition type and panel object type.
        /// </summary>
        public int? ConditionTarget { get; set; }

        /// <summary>
        /// Index of linked action 
        /// </summary>
        public int? LinkedActionIndex { get; set; }

        /// <summary>
        /// Action queue start message reporting flag.
        /// </summary>
        public bool ActionStartReport { get; set; }

        /// <summary>
        /// Action queue finish message reporting flag.
        /// </summary>
        public bool ActionFinishReport { get; set; }

        /// <summary>
        /// Action only flag. Only used for Lockset unlock and door sequence operations. The others are obsolete.
        /// </summary>
        public bool ActionOnly { get; set; }
    }

    public class PRSDActionTableCollection : TableCollection<PRSActionTable>
    {

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The 128-entry capacity result is added first, ahead of any child results, and child
            // entries are still validated when the capacity is exceeded.
            var rv = new List<ValidationResult>
            {
                ValidateMaxCapacity(128)
            };

            //child object validation
            rv.AddRange(ValidateChildObjects());

            return rv;
        }

        public override IOrderedEnumerable<PRSActionTable> AsOrdered()
        {
            // Entries are ordered by Id only, not by ActionIndex, so the priority value has no
            // effect on this ordering; entries with equal Ids keep their insertion order because
            // OrderBy is a stable sort.
            return this.OrderBy(a => a.Id);
        }

        public PRSDActionTableCollection() : base()
        {
        }

        public PRSDActionTableCollection(IEnumerable<PRSActionTable> data) : base(data)
        {
        }

        /// <summary>
        /// Backwards compatability
        /// </summary>
        public PRSDActionTableCollection(uint panelId, IEnumerable<PRSActionTable> data) : base(data)
        {
        }
    }
}
