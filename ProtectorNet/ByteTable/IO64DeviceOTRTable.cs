/*
 * Defines one timed row per device and a collection that validates and orders those rows. Each row
 * holds an elevator number, expander and relay index, floor, start and stop times, and a mode. The
 * collection requires every row to share the first row's PanelId and passes each ElevatorNum group
 * to a capacity check of 64. It then adds the results of the rows' own validation. Only the
 * constructor that takes a panelId guarantees a non-empty collection, by adding a placeholder row
 * when the given data is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System;
using ProtectorNet.ByteTools;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.Controllers.Gen1.Abstract;
using validation = ProtectorNet.Lang.Validation;
using ProtectorNet.Lockset.Schlage.Common;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class IO64DeviceOTRTable : IValidatableObject
    {
        /// <summary>
        /// Set to true only inside CreatePlaceHolder through the object initializer. It has no
        /// DataMember, so a deserialized row always reads false.
        /// </summary>
        bool isPlaceHolder=false;
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// The placeholder spans one second on a single day with Mode set to Card. CustomerId and
        /// DeviceId stay at 0, below their Range minimum of 1.
        /// </summary>
        public static IO64DeviceOTRTable CreatePlaceHolder(int panelId)
        {
            return new IO64DeviceOTRTable()
            {
                PanelId = panelId,
                isPlaceHolder = true,
                StartTime = new DateTime(2012, 1, 1,0,0,0),
                StopTime = new DateTime(2012, 1, 1, 0, 0, 1),
                Mode = (int)FloorTimeZoneMode.Card
            };
        }

        public bool IsPlaceHolder => isPlaceHolder;

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Required on a non-nullable int can never fail because the value is never null, so
        /// ElevatorNum 0 passes; the same holds for the other Required int fields.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int ElevatorNum { get; set; }

        /// <summary>
        /// Both indexes run from 1 to 8 inclusive, so 0 is rejected.
        /// </summary>
        [Range(1d, 8d)]
        [DataMember]
        public int ExpanderIndex { get; set; }

        [Range(1d, 8d)]
        [DataMember]
        public int RelayIndex { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int FloorNumber { get; set; }

        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int DeviceId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int PanelId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// EnumDataType rejects any integer that is not a defined FloorTimeZoneMode value.
        /// </summary>
        [EnumDataType(typeof(FloorTimeZoneMode))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int Mode { get; set; }
    }

    public class IO64DeviceOTRTableCollection : TableCollection<IO64DeviceOTRTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var vrList = new List<ValidationResult>();
            // The expected value comes from the first row. On an empty collection it falls back to
            // 0, but there are then no rows to compare.
            vrList.Add(ValidateColumnShouldbeConsistent<int>(nameof(IO64DeviceOTRTable.PanelId), a => a.PanelId, (this.Count > 0) ? this[0].PanelId : 0));
            // Rows are grouped per elevator, so the limit of 64 applies to each ElevatorNum on its
            // own rather than to the whole collection.
            foreach(var group in this.GroupBy(a => a.ElevatorNum))
                vrList.Add(ValidateMaxCapacity(group, 64));
            vrList.AddRange(ValidateChildObjects());
            return vrList;
        }

        public override IOrderedEnumerable<IO64DeviceOTRTable> AsOrdered()
        {
            // Sorts by elevator first and then by start time within each elevator.
            return this.OrderBy(a => a.ElevatorNum).ThenBy(a => a.StartTime);
        }

        public IO64DeviceOTRTableCollection() : base() { }
        public IO64DeviceOTRTableCollection(IEnumerable<IO64DeviceOTRTable> data) : base(data)
        {
        }

        /// <summary>
        /// The uint panelId is cast to int, so a value above Int32.MaxValue becomes negative. The
        /// placeholder is added only when the given data is empty.
        /// </summary>
        public IO64DeviceOTRTableCollection(uint panelId, IEnumerable<IO64DeviceOTRTable> data) : base(data)
        {
            if (this.Data.Count == 0)
                this.Data.Add(IO64DeviceOTRTable.CreatePlaceHolder((int)panelId));
        }
    }
}
