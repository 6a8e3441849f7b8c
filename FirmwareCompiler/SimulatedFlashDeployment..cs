/*
 * Builds an in-memory flash image from parsed hex records and reports the address range, byte
 * length and 16-bit CRC of the loaded data. AddLine takes each record as bytes: a count, a 16-bit
 * address, a record type, and data from index 4. Address-base records set upper bits that later
 * data records add to their offset. Data addresses get the top bit set, widen HexMinAddress and
 * HexMaxAddress, and are copied at an offset from APPLICATION_START. Done must follow the last
 * AddLine, because it aligns the range and only then sets VirtualStartAddress, FirmwareByteLength
 * and CRC.
 */
using System;

namespace FirmwareCompiler
{
    public class SimulatedFlashDeployment
    {
        const UInt32 SECTOR = 256;
        const UInt32 KB     = 1024;
        const UInt32 MB     = 1048576;

        const UInt32 MAX_DATA_ARRAY     = 1048576;
        const UInt32 MAX_HEX_FILE_SIZE  = 3145728;  //3 MB
        const UInt32 NUM_OF_SECTOR      = 4096;     //1MB flash 256 Bytes = Sector -> 4096
        const UInt32 MAX_LINE_NUM       = 65535;
        const UInt32 MAX_BYTE_PER_LINE  = 21;
        const UInt32 BOOT_SECTOR_BEGIN  = 2680160256;
        const UInt32 APPLICATION_START  = 2634022912;

        /// <summary>
        /// Upper address bits from the last extended linear address record; they are added to each
        /// data record's 16-bit offset and cleared by segment and end-of-file records.
        /// </summary>
        UInt32 extLineAddress;
        UInt32 extSegAddress;
        UInt32 virtProgramAddress;
        UInt32 localFlashAddress;


        public ushort CRC { get; set; }
        public uint HexMinAddress { get; private set; }
        public uint HexMaxAddress { get; private set; }
        public uint HexTotalLines { get; private set; }
        public uint VirtualStartAddress { get; private set; }
        public uint FirmwareByteLength { get; private set; }

        /// <summary>
        /// Bytes that no record writes keep the constructor's 0xFF fill, so gaps inside the
        /// min-to-max range enter the CRC as 0xFF.
        /// </summary>
        private readonly byte[] dataFlashImage = new byte[2 * 1024 * 1024];

        public SimulatedFlashDeployment()
        {
            for (int i = 0; i < dataFlashImage.Length; i++)
                dataFlashImage[i] = 0xFF;

            // These start values let the first data record set both bounds.
            HexMinAddress = uint.MaxValue;
            HexMaxAddress = 0;
            
        }


        public void AddLine(byte[] line)
        {
            // Counts every record, including types the switch ignores.
            HexTotalLines++;
            int dataLength = line[0];
            HexRecordType recordType = (HexRecordType)line[3];

            switch (recordType)
            {
                case HexRecordType.DATA_RECORD:

                    UInt32 lineAddr = (UInt32)((line[1] << 8) & 0xFF00 | (line[2]) & 0xFF);
                    lineAddr = (lineAddr & MAX_LINE_NUM);
                    lineAddr += extLineAddress;

                    virtProgramAddress = PA_TO_KVA0(lineAddr);
                    // Records whose address reaches BOOT_SECTOR_BEGIN once the top bit is set are
                    // neither tracked nor copied.
                    if (virtProgramAddress < BOOT_SECTOR_BEGIN)
                    {
                        // HexMaxAddress is one past the last byte, e.g. 8 data bytes at address A
                        // give A + 8.
                        if (HexMaxAddress < virtProgramAddress + dataLength)
                            HexMaxAddress = virtProgramAddress + (UInt32)dataLength;

                        if (HexMinAddress > virtProgramAddress)
                            HexMinAddress = virtProgramAddress;

                        // An address below APPLICATION_START wraps around in the unsigned
                        // subtraction, and an offset past the image end makes Array.Copy throw.
                        localFlashAddress = VA_TO_LOCAL_0Base(virtProgramAddress);

                        Array.Copy(line, 4, dataFlashImage, (long)localFlashAddress, dataLength);
                    }

                    break;

                case HexRecordType.EXT_SEG_ADDRESS_RECORD:
                    // Bytes 4 and 5 form a 16-bit segment shifted left by 4, e.g. 0x12 0x34 gives
                    // 0x12340.
                    extSegAddress = (((UInt32)line[4] << 12) & 0xFF000) | (UInt32)((line[5] << 4) & 0xFF0);
                    extLineAddress = 0;
                    break;

                case HexRecordType.EXT_LIN_ADDRESS_RECORD:
                    // Bytes 4 and 5 become bits 31 to 16, e.g. 0x00 0x01 gives 0x00010000.
                    extLineAddress = ((UInt32)line[4] << 24) & 0xFF000000 | (UInt32)(line[5] << 16) & 0xFF0000;
                    extSegAddress = 0;
                    break;

                case HexRecordType.END_OF_FILE_RECORD:
                    extLineAddress = 0;
                    extSegAddress = 0;
                    break;
            }
        }

        public void Done()
        {
            
            // Rounds the start down to a multiple of 4, e.g. 0x...0007 becomes 0x...0004.
            HexMinAddress -= HexMinAddress % 4;
            // Rounds the end up to a multiple of 4, e.g. 0x...0005 and 0x...0006 give 0x...0008.
            HexMaxAddress += (4 - HexMaxAddress % 4) % 4;

            VirtualStartAddress = HexMinAddress;
            FirmwareByteLength = (HexMaxAddress - HexMinAddress);

            // The CRC covers FirmwareByteLength image bytes, beginning at the image offset of the
            // rounded start address.
            var crc = ProtectorNet.UDPFirmwareUpdater.Helpers.CalculateCrc(dataFlashImage, (int)FirmwareByteLength, (int)VA_TO_LOCAL_0Base(HexMinAddress));
            CRC = crc;
        }
        #region Private Methods

        static uint PA_TO_KVA0(uint pa)
        {
            return (pa | 0x80000000);
        }


        static uint VA_TO_LOCAL_0Base(uint pa)
        {
            return (pa - APPLICATION_START);
        }


        #endregion Private Methods

        internal enum HexRecordType : byte
        {
            /* Signifies an data record. This tells us that we have to put
             * it at a particular address */
            DATA_RECORD = 0,

            /* Siginifies an end of file record */
            END_OF_FILE_RECORD = 1,

            /* Signifies an extended segment address record */
            EXT_SEG_ADDRESS_RECORD = 2,

            /* Signfies an extended linear address record */
            EXT_LIN_ADDRESS_RECORD = 4
        }


    }
}
