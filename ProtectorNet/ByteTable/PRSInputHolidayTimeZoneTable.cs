/*
 * Packs holiday time zones for panel inputs into one bank of bytes and sends them as
 * SendInputTimeZones packets. The collection sorts entries by input index, hour and minute and
 * checks capacity, panel consistency and duplicate times. Its panelId constructor adds a midnight
 * placeholder when there is no data. PopulateDataArray must run first: it gives each of 16 inputs
 * a 16-byte block with up to five 3-byte slots and sets the sector counts that GetTablePackets
 * walks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class PRSInputHolidayTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSInputHolidayTimeZoneTable,PRSInputHolidayTimeZoneTableCollection>
    {
        #region Constructors

        public PRSInputHolidayTimeZoneTableFormatter(uint panelId)
            : base(panelId)
        {
        }
        #endregion

        public override int StartBank
        {
            // The fixed bank for this table, also recorded as LastBankNumber.
            get { return 421; }
        }
        /// <summary>
        /// Relies on AsOrdered so that each input's holidays arrive earliest first; slots are
        /// filled in that order.
        /// </summary>
        public override void PopulateDataArray( System.Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, PRSInputHolidayTimeZoneTableCollection data)
        {
            // Data is saved in 3 byte incriments.
            // 5 Sets per input, total of 16 inputs. So count == 80
            // hour/minute/mode = 3 Bytes 
            // Covers nearly 1 Bank of data.

            int count = data.Count;
            uint inByteLocation = 0;
            var dataSet = data.AsOrdered().ToArray();
            // Counts how many holidays each of the 16 inputs has written so far, which picks the
            // next free slot.
            uint [] inputHolidayCounter = new uint[16];
            Array.Clear(inputHolidayCounter, 0 , 16);
            for (int i = 0; i < count; i++)
            {
                // Indexes 16 and above have no block in this table and are dropped, even though
                // the Range on Index allows up to 49.
                if (dataSet[i].Index >= 16)
                {
                    continue;
                }

                // Once an input has five holidays, its remaining entries, which are later in the
                // day by the sort, are dropped.
                if (inputHolidayCounter[dataSet[i].Index] >= 5)
                {
                    continue;
                }

                // Example: index 3's third holiday (counter 2) goes to 3 * 16 + 2 * 3 = 54,
                // filling bytes 54 to 56. Five slots use 15 of the 16 bytes, and 16 blocks fill
                // the first 256 bytes.
                inByteLocation = (uint) (dataSet[i].Index * 16);

                inByteLocation += inputHolidayCounter [dataSet [i].Index] * 3;

                TableRawByte[inByteLocation++] = (byte) (dataSet[i].Hour);
                TableRawByte[inByteLocation++] = (byte)dataSet[i].Min;
                TableRawByte[inByteLocation++] = (byte)dataSet[i].Mode;

                inputHolidayCounter[dataSet[i].Index]++;

            }


            // Per-sector word counts and the valid sector count come from the filled buffer; the
            // bridging call's result replaces the count.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector,NumOfValidSectorsInBank);

            // The last sector is one below the valid sector count, or 0 when none is valid.
            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank > 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Runs the same sector walk as the floor table formatter, but its packets use
        /// SendInputTimeZones and expect InputTimeZonesAck. Sequence numbers also count empty
        /// sectors that are skipped.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            
            ushort startingBank = (ushort) StartBank;
            byte startingSectorNumber = (byte) 0;

            List<TablePacket> tablePackets = new List<TablePacket>();
            Tuple<ushort, byte> lastBankAndSector = null;
            uint commandSeqNo = 1;
            do
            {
                if (lastBankAndSector != null)
                {
                    startingBank = lastBankAndSector.Item1;
                    startingSectorNumber = lastBankAndSector.Item2;
                }
                if (NumOfValidWordsInSector[startingSectorNumber] != 0)
                {
                    var tablePacket = new TablePacket(PanelId,
                        ServerPacketType.UpdateFlashInputHtzTable,
                        PanelPacketType.UpdateFlashInputHtzTable_Ack,
                        PanelPacketType.UpdateFlashInputHtzTable_Nack,
                        commandSeqNo);
                    // Header: bank low byte, bank high byte, sector, valid sector count and word
                    // count; bank 421 gives 0xA5 then 0x01.
                    var lcPayloadInfo = new[]
                    {
                        (byte) startingBank, (byte) (startingBank >> 8), startingSectorNumber,
                        NumOfValidSectorsInBank, NumOfValidWordsInSector[startingSectorNumber]
                    };
                    tablePacket.InitPayloadBuffer(lcPayloadInfo.Length,(NumOfValidWordsInSector[startingSectorNumber] * 2));
                    var payload = new byte[NumOfValidWordsInSector[startingSectorNumber]*2];
                    for (int j = 0; j < payload.Length; j++)
                    {
                        // The payload is word count * 2 bytes, read from sector * 256 onward.
                        payload[j] = TableRawByte[(startingSectorNumber*256) + j];
                    }

                    tablePacket.SetPayloadHeader(lcPayloadInfo);
                    tablePacket.SetPayload(payload);
                    tablePacket.SetPacketIdentifiers(commandSeqNo, startingBank, startingSectorNumber);

                    tablePackets.Add(tablePacket);
                }
                var bankSector = GetTheNextBankSector(startingBank, startingSectorNumber);
                // The next position equalling the one just used would loop forever, so the walk
                // stops with an exception.
                if (bankSector!= null && lastBankAndSector != null && bankSector.Item1 ==lastBankAndSector.Item1 && bankSector.Item2 ==lastBankAndSector.Item2 )
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastBankAndSector = bankSector;
                commandSeqNo += 1;
            } while (lastBankAndSector != null);

            return tablePackets;
        }
    }

    /// <summary>
    /// structure of PRSInputHolidayTimeZoneTable: 3 bytes per holiday (16 inputs x 5 holidays x 3 bytes = 240 bytes)
    /// Index: total records: 16x5=80
    /// Hour, Min and Mode - 1 byte each
    /// </summary>
    [DataContract]
  public class PRSInputHolidayTimeZoneTable : IValidatableObject
  {
      /// <summary>
      /// CustomerId, Index, Hour and Min all carry [Key], forming a composite key; Column order is
      /// given for Index, Hour and Min.
      /// </summary>
      [Key]
      [Range(1, int.MaxValue)]
      [Required(ErrorMessageResourceName = "AttributeRequired",
          ErrorMessageResourceType = typeof(Validation))]
      [DataMember]
      public int CustomerId { get; set; }

      /// <summary>
    /// The Panel ID
    /// </summary>
    [Range(1, int.MaxValue)]
    [Required(ErrorMessageResourceName = "AttributeRequired",
        ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int PanelId { get; set; }

    /// <summary>
    /// The Input Time Zone index
    /// </summary>
    [Key]
    [Column(Order = 2)]
    [Range(0d, 49d)]
    [Required(ErrorMessageResourceName = "AttributeRequired",
        ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public Int64 Index { get; set; }
        

        /// <summary>
      /// Time Hour of a <see cref="PRSInputHolidayTimeZoneTable"/>
      /// </summary>
      [Key]
    [Column(Order = 3)]
    [Range(0, 23, ErrorMessageResourceName = "AttributeRange",
        ErrorMessageResourceType = typeof(Validation))]
    [Required(ErrorMessageResourceName = "AttributeRequired",
        ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int Hour { get; set; }

      /// <summary>
      /// Time Minute of a <see cref="PRSInputHolidayTimeZoneTable"/>
      /// </summary>
      [Key]
      [Column(Order = 4)]
      [Range(0, 59, ErrorMessageResourceName = "AttributeRange",
          ErrorMessageResourceType = typeof(Validation))]
      [Required(ErrorMessageResourceName = "AttributeRequired",
          ErrorMessageResourceType = typeof(Validation))]
      [DataMember]
      public int Min { get; set; }

      /// <summary>
      /// Time Span State
      /// </summary>
      [EnumDataType(typeof(InputTimeZoneMode))]
      [Required(ErrorMessageResourceName = "AttributeRequired",
          ErrorMessageResourceType = typeof(Validation))]
      [DataMember]
      public int Mode { get; set; }

    #region IValidatableObject Members

    /// <summary>
    /// Validates the data in this instance
    /// </summary>
    /// <param name="validationContext"></param>
    /// <returns></returns>
    public System.Collections.Generic.IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult>
      Validate(
        System.ComponentModel.DataAnnotations.ValidationContext validationContext)
    {
      // Validate data here
      System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult> result =
        new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
      // Adds no checks of its own; duplicates and capacity are checked by the collection.
      return result;
    }
    #endregion
  }

    public class PRSInputHolidayTimeZoneTableCollection : TableCollection<PRSInputHolidayTimeZoneTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var valdationResults = new List<ValidationResult>();
            // Caps the collection at 250 entries, which is 5 for each of the 50 indexes the Range
            // on Index allows.
            valdationResults.Add(ValidateMaxCapacity(5 * 50));

            valdationResults.Add(ValidateColumnShouldbeConsistent(nameof(PRSInputHolidayTimeZoneTable.PanelId),
                a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            //need to check that this entry is unique

            if (this.Select(a => a.Index.ToString("D4") +  a.Hour.ToString("D4") + a.Min.ToString("D4") ).GroupBy(i => i).Where(g => g.Count() > 1).Any())
            {
                valdationResults.Add(new ValidationResult(ByteTables.TimeZone_DuplicateEntry,
                    new List<string>() { nameof(PRSInputHolidayTimeZoneTable.Index),
                        nameof(PRSInputHolidayTimeZoneTable.Hour),
                        nameof(PRSInputHolidayTimeZoneTable.Min)}));
            }
            else
            {
                // ValidationResult.Success is null, so this adds a null entry rather than an
                // error.
                valdationResults.Add(ValidationResult.Success);
            }
            valdationResults.AddRange( ValidateChildObjects());
            return valdationResults;
        }

        public override IOrderedEnumerable<PRSInputHolidayTimeZoneTable> AsOrdered()
        {
            // Sorting by index then time lets PopulateDataArray fill each input's slots earliest
            // first.
            return this.OrderBy(a => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }
        #region Constructors

        public PRSInputHolidayTimeZoneTableCollection()
        {
        }

        public PRSInputHolidayTimeZoneTableCollection(IEnumerable<PRSInputHolidayTimeZoneTable> data)
            : base(data)
        {
        }
        public PRSInputHolidayTimeZoneTableCollection(uint panelId, IEnumerable<PRSInputHolidayTimeZoneTable> data)
            :base(data)
        {
            // With no data, one placeholder at index 0, 00:00, mode 0 is added, so the collection
            // is never empty.
            if (Data.Count == 0)
                Data.Add(new PRSInputHolidayTimeZoneTable()
                {
                    PanelId = (int)panelId
                    ,Index = 0
                    ,Hour = 0
                    ,Min = 0
                    ,Mode = 0
                });
        }


        #endregion

    }
}
