/*
 * Defines one reader's configuration record and the collection that validates, orders and pads
 * those records for ODMReaderConfigTableFormatter. The record's rules come from data annotation
 * attributes, and its own Validate adds none. The collection checks capacity, a single shared
 * PanelId and unique reader numbers. It also supplies the PanelId/ReaderNum order that decides
 * each record's slot in the byte table, and its panelId constructor adds placeholders so that
 * reader numbers 0–7 are all present.
 */
using System.Collections.Generic;
using ProtectorNet.Lang;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ODMReaderConfigTable : IValidatableObject
    {
       /// <summary>
       /// Always returns an empty list. Every constraint on this type comes from the attributes on
       /// its properties.
       /// </summary>
       public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();
          
            return errors;
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int CustomerId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int PanelId { get; set; }
     
        /// <summary>
        /// The formatter places records by their sorted position, so ReaderNum affects slot order
        /// and the paired-reader byte rather than serving as an index itself.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 15)]
        [DataMember]
        public int ReaderNum { get; set; }

        /// <summary>
        /// This is the only property the formatter writes as four bytes, little-endian.
        /// FillInMissingRecords gives a companion record the maximum DeviceId plus one.
        /// </summary>
        [Key]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int DeviceId { get; set; }

        /// <summary>
        /// Written as a single byte, so the 1–100 range keeps the value intact.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, 100, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int KeyPadInputInterval { get; set; }

        /// <summary>
        /// Also written as a single byte; the 5–50 range fits.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(5, 50, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int BackToBackInterferenceFilterInterval { get; set; }

        /// <summary>
        /// Each special action code becomes one byte in the table and must be a defined
        /// ReaderSpecialActionCode value.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        [DataMember]
        public int SpecialActionCode0 { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        [DataMember]
        public int SpecialActionCode1 { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        [DataMember]
        public int SpecialActionCode2 { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        [DataMember]
        public int SpecialActionCode3 { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        [DataMember]
        public int SpecialActionCode4 { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool TripleSwipeEnabled { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool KeypadEnabled { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool Disabled { get; set; }
        
        /// <summary>
        /// Records that share a DoorIndex are paired: each one's slot stores the other's ReaderNum.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int DoorIndex { get; set; }
                
        /// <summary>
        /// Written as 2 when true and 1 when false.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool IsInside { get; set; }

        /// <summary>
        /// Has no range attribute, so values above 255 lose their upper bits when written as one
        /// byte.
        /// </summary>
        [DataMember]
        public int SameCardFilterInterval { get; set; }  // normal time to pass a same card

        [DataMember]
        public int ReaderInputInterval { get; set; }  // key interval for card data input

        [DataMember]
        public bool BlockKeypadAfter5Attempts { get; set; }  // (old) block keypad after 5 consecutive wrong attempts (used to be enabled by default)

        /// <summary>
        /// sampling mode - fully independent-UID, burst-download or strict-CSN mode
        /// </summary>
        [DataMember]
        public ReaderSamplingMode SamplingMode { get; set; }

    }

    public class ODMReaderConfigTableCollection : TableCollection<ODMReaderConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();
            // 16 readers at 32 bytes each fill 512 bytes, which is two 256-byte sectors.
            errors.Add(ValidateMaxCapacity(16));
            // Every record must share the first record's PanelId. An empty collection compares
            // against 0.
            errors.Add(ValidateColumnShouldbeConsistent("PanelId", a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            errors.Add(ValidateUniqueColumn("ReaderNum", a => a.ReaderNum));
            errors.AddRange(ValidateChildObjects());
           
            return errors;
        }

        public override IOrderedEnumerable<ODMReaderConfigTable> AsOrdered()
        {
            // This order decides which 32-byte slot each record gets in the formatter, and which
            // partner is found first for a shared door.
            return this.OrderBy(a => a.PanelId).ThenBy(a => a.ReaderNum);
        }

        public ODMReaderConfigTableCollection() : base()
        {

        }

        public ODMReaderConfigTableCollection(IEnumerable<ODMReaderConfigTable> data) : base(data)
        {

        }

		/// <summary>
		/// For each reader number 0–7 not already present, a placeholder is added with DeviceId 0
		/// and DoorIndex equal to the reader number. Existing records, including numbers 8–15, are
		/// kept as they are. With readers 0 and 3 supplied, placeholders 1, 2, 4, 5, 6 and 7 are
		/// added, so the formatter sees eight records and does not call FillInMissingRecords.
		/// </summary>
		public ODMReaderConfigTableCollection(uint panelId, IEnumerable<ODMReaderConfigTable> data) : base(data)
		{
		   
			for (int i = 0; i < 8; ++i)
			{
			   if(this.Data.Any(e => e.ReaderNum == i))
					continue;

				this.Data.Add(new ODMReaderConfigTable() { DeviceId = 0, PanelId = (int)panelId, ReaderNum = i, DoorIndex = i});
			}          
		}
	}
}
