/*
 * Loads an Intel HEX firmware file from raw bytes into a 1 MB flash image and hands it out as
 * 256-byte sectors. Initialize parses the text into one byte row per record. It then runs
 * DecodeHexData to place data records into the image, UpdateSectorDataValidFlag to find sectors
 * that hold non-0xFF data, and CalculateHexDataCrc to checksum the span of those sectors.
 * HexLoadedFlag is set only when all three succeed. GetNextSector then returns each non-blank
 * sector in order through one shared buffer, and ResetSectorPointer rewinds that stream. Failures
 * are recorded in HexLastErrorCode.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    class PRSHexManager
    {
        private const uint SECTOR = ((uint)256); // 256 bytes per sector.
        private const uint KB = ((uint)1024);
        private const uint MB = (KB * KB);
        /// <summary>
        /// The image covers 1 MB from APPLICATION_START, so image offsets run from 0 to 0xFFFFF.
        /// </summary>
        private const uint MAX_DATA_ARRAY = (MB); 
        private const uint MAX_HEX_FILE_SIZE = ((3 * MB)); 
        /// <summary>
        /// 1 MB / 256 gives 4096 sectors, which is the range of every sector index below.
        /// </summary>
        private const uint NUM_OF_SECTOR = ((uint)(MAX_DATA_ARRAY / SECTOR)); 
        private const uint MAX_LINE_NUM = ((uint)131070); 
        /// <summary>
        /// A record row holds a length byte, two address bytes, a type byte, up to 16 data bytes
        /// and a checksum byte, since 16 + 5 = 21.
        /// </summary>
        private const uint MAX_BYTE_PER_LINE = ((uint)21); 

        /// <summary>
        /// Data records at or above this address are kept out of the image and the address range.
        /// </summary>
        private const uint BOOT_SECTOR_BEGIN = ((uint)0x9FC00000); 
        /// <summary>
        /// Image offset 0 maps to this address, so each stored byte goes to its address minus this
        /// value.
        /// </summary>
        private const uint APPLICATION_START = ((uint)0x9D000000); 

        /// <summary>
        /// Set once the large buffers exist, so repeated Initialize calls reuse and clear them
        /// rather than allocate again.
        /// </summary>
        private bool _fieldsInit = false;
        /// <summary>
        /// Reset to 0xFF on each load, and the sector scan treats 0xFF bytes as blank.
        /// </summary>
        private byte[] dataFlashImage;
        private byte[][] dataArrayHex;
        private bool[] sectorDataValidFlag;
        /// <summary>
        /// GetNextSector returns this buffer and overwrites it on every call, so a caller must use
        /// or copy a sector before asking for the next.
        /// </summary>
        public byte[] sectorData;
        /// <summary>
        /// Lookup table for the four-bit steps of CalculateHexDataCrc, indexed by a value from 0 to
        /// 15.
        /// </summary>
        private static readonly UInt16[] crc_table = new UInt16[(16)] 
        {
            0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
            0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef 
        };

        public PRSHexManager()
        {
            HexLastErrorCode = HexErrorCode.NO_ERROR;
            SectorIndex = 0xFFFF;
            SentSectorCount = 0;
        }

        public UInt16 SentSectorCount
        {
            get;
            private set;
        }

        public bool HexLoadedFlag
        {
            get;
            private set;
        }

        public UInt32 HexTotalLines
        {
            get;
            private set;
        }

        public HexErrorCode HexLastErrorCode
        {
            get;
            private set;
        }

        public UInt32 VirtualStartAddress
        {
            get;
            private set;
        }

        public UInt32 FirmwareByteLength
        {
            get;
            private set;
        }

        public UInt16 StartSector
        {
            get;
            private set;
        }

        public UInt16 LastSector
        {
            get;
            private set;
        }

        public UInt16 NumOfValidSector
        {
            get;
            private set;
        }

        public UInt16 CRCResult
        {
            get;
            private set;
        }

        public UInt32 HexMinAddress
        {
            get;
            private set;
        }

        public UInt32 HexMaxAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// Cursor for GetNextSector: 0xFFFF before the first call, otherwise the last sector
        /// returned, and 0 once the scan has passed LastSector.
        /// </summary>
        public  UInt16 SectorIndex
        {
            get;
            private set;
        }
        /// <summary>
        /// Rewinds the stream so GetNextSector starts again from StartSector, while the loaded
        /// image stays in place.
        /// </summary>
        public void ResetSectorPointer()
        {
            SectorIndex = 0xFFFF;
            SentSectorCount = 0;
        }

        public void Initialize(byte[] bArray)
        {
            Int32 byteIdx;
            byte c, ch;
            if (!_fieldsInit)
            {
                dataFlashImage = new byte[MAX_DATA_ARRAY];
                dataArrayHex = new byte[MAX_LINE_NUM][];
                sectorDataValidFlag = new bool[NUM_OF_SECTOR];
                sectorData = new byte[SECTOR];
                for (int i = 0; i < MAX_LINE_NUM; i++) dataArrayHex[i] = new byte[MAX_BYTE_PER_LINE];
                for (int i = 0; i < sectorData.Length; i++) sectorData[i] = 0xff;
                _fieldsInit = true;
            }

            // Clearing both buffers keeps bytes from an earlier load out of this one.
            for (int i = 0; i < dataFlashImage.Length; i++) dataFlashImage[i] = 0xff;
            for (int i = 0; i < sectorData.Length; i++) sectorData[i] = 0xff;
            
            HexLastErrorCode = HexErrorCode.NO_ERROR;
            HexLoadedFlag = false;
            StartSector = 0xFFFF;
            LastSector = 0xFFFF;
            HexTotalLines = 0;
            HexMinAddress = 0;
            HexMaxAddress = 0;
            SectorIndex = 0xFFFF;
            SentSectorCount = 0;

            // Inputs of 3 MB or more are rejected before any parsing.
            if (bArray.Length >= MAX_HEX_FILE_SIZE)
            {
                HexLastErrorCode = HexErrorCode.LOAD_DATA_SIZE_OUT_OF_RANGE;
                return;
            }

            // Int32.MaxValue in byteIdx means the parser is between records, where the next byte
            // must be ':'.
            byteIdx = Int32.MaxValue;
            for (UInt32 i = 0; i < bArray.Length; i++)
            {
                if (byteIdx == Int32.MaxValue) // we don't start.
                {
                    if (bArray[i] != 0x3a) // not ':' which is the beginning of a record.
                    {
                        HexLastErrorCode = HexErrorCode.HEX_FILE_FORMAT_ERROR;
                        HexTotalLines = 0;
                        return;
                    }
                    byteIdx = 0;
                }
                else
                {
                    // CR bytes are skipped, so CRLF and LF endings both work; an LF closes the
                    // record and counts one line.
                    if (bArray[i] == 0x0D)
                        continue;

                    if (bArray[i] == 0x0A)
                    {
                        HexTotalLines++;
                        byteIdx = Int32.MaxValue;
                    }
                    else
                    {
                        // Hex digits are read in pairs, so a digit that is the last input byte has
                        // no partner and is a format error.
                        if (i + 1 >= bArray.Length)
                        {
                            HexLastErrorCode = HexErrorCode.HEX_FILE_FORMAT_ERROR;
                            HexTotalLines = 0;
                            return;
                        }

                        if (HexTotalLines >= MAX_LINE_NUM || byteIdx >= MAX_BYTE_PER_LINE)
                        {
                            HexLastErrorCode = HexErrorCode.HEX_FILE_FORMAT_ERROR;
                            HexTotalLines = 0;
                            return;
                        }

                        // Turns two ASCII hex digits of either case into one byte. For example,
                        // '1' then 'D' gives 1 << 4 = 0x10, plus 0x44 + 10 - 65 = 13, which makes
                        // 0x1D.
                        if (bArray[i] >= 0x61)
                            ch = (byte)((bArray[i]) + 10 - 97);
                        else if (bArray[i] >= 0x41)
                            ch = (byte)((bArray[i]) + 10 - 65);
                        else ch = (byte)((bArray[i]) - 0x30);
                        ch = (byte)(ch << 4);
                        i = (UInt32)(i + 1);
                        if (bArray[i] >= 0x61)
                            ch += (byte)((bArray[i]) + 10 - 97);
                        else if (bArray[i] >= 0x41)
                            ch += (byte)((bArray[i]) + 10 - 65);
                        else
                            ch += (byte)((bArray[i]) - 0x30);

                        // In each row, byte 0 is the record length, bytes 1 and 2 the address,
                        // byte 3 the type, and the rest the data and checksum.
                        dataArrayHex[HexTotalLines][byteIdx] = ch;
                        byteIdx++;
                    }
                }
            }

            // Counts a last record that has bytes but no closing LF.
            if (byteIdx > 0 && byteIdx != Int32.MaxValue)
                HexTotalLines++;

            // Each step runs only if the previous one returned true.
            if (DecodeHexData()) // Step1: Decode hex image and store in dataFlashImage[] array.
                if (UpdateSectorDataValidFlag()) // Step2: update sectorDataValidFlag[] array.
                    if (CalculateHexDataCrc()) // Step3: calculate the CRC of the Hex data.
                    {
                        HexLoadedFlag = true;
                        return;
                    }
            HexLoadedFlag = false;
        }

        /// <summary>
        /// Walks the rows in order and keeps the current segment base from type 2 records and the
        /// upper linear base from type 4 records. It copies data records into dataFlashImage and
        /// widens HexMinAddress and HexMaxAddress. It returns true only if a type 1 end record was
        /// seen.
        /// </summary>
        private bool DecodeHexData()
        {
            UInt32 address;
            byte recordType;
            bool eofFlag = false;
            // The extremes start inverted, so the first stored data record sets both of them.
            HexMinAddress = UInt32.MaxValue;
            HexMaxAddress = 0;

            UInt32 segAddress = 0;
            UInt32 lineAddress = 0;
            UInt32 baseAddress = 0;

            if (HexTotalLines == 0)
            {
                HexLastErrorCode = HexErrorCode.HEX_FILE_DECODE_ERROR;
                return false;
            }

            for (Int32 eachLine = 0; eachLine < HexTotalLines; eachLine++)
            {
                byte recordLen = dataArrayHex[eachLine][0];
                // The length byte plus five header and checksum bytes must fit into one 21-byte
                // row.
                if (recordLen + 5 > MAX_BYTE_PER_LINE)
                {
                    HexLastErrorCode = HexErrorCode.HEX_FILE_DECODE_ERROR;
                    return false;
                }
                address = dataArrayHex[eachLine][1];
                address <<= (8);
                address += dataArrayHex[eachLine][2];
                recordType = dataArrayHex[eachLine][3];

                // Record types other than 0, 1, 2 and 4 are passed over.
                switch (recordType)
                {
                    case 0: 
                        // Adds the upper 16 bits from the last type 4 record and the segment base
                        // from the last type 2 record, then forces the
                        // kernel-segment bit, e.g. 0x1D00 upper and 0x0010 offset become
                        // 0x9D000010.
                        address += lineAddress + segAddress;
                        address |= 0x80000000;
                        // Data bytes whose offset lies past 1 MB are not stored, but they still
                        // widen the address range.
                        if (address < BOOT_SECTOR_BEGIN)
                        {
                            if (HexMaxAddress < (address + recordLen))
                                HexMaxAddress = address + recordLen;

                           
                            if (HexMinAddress > address)
                                HexMinAddress = address;

                            baseAddress = address - APPLICATION_START;

                            for (Int32 Index = 0; Index < recordLen; Index++)
                                if ((baseAddress + Index) < MAX_DATA_ARRAY)
                                    dataFlashImage[baseAddress + Index] = dataArrayHex[eachLine][4 + Index];
                        }
                        break;
                    case 2: // extended address
                        // Sets the segment value times 16. For example, data bytes 0x12 and 0x34
                        // give 0x12000 | 0x340 = 0x12340.
                        address = (UInt32)(dataArrayHex[eachLine][(4 + 0) + 0] << 12);
                        address |= (UInt32)(dataArrayHex[eachLine][(4 + 0) + 1] << 4);
                        segAddress = address;
                        break;
                    case 4: // extended linear address
                        // Sets the upper 16 bits. For example, data bytes 0x1D and 0x00 give
                        // 0x1D000000.
                        address = (UInt32)(dataArrayHex[eachLine][((4 + 0) + 0)] << 24);
                        address |= (UInt32)(dataArrayHex[eachLine][((4 + 0) + 1)] << 16) & 0x00ff0000;
                        lineAddress = address;
                        break;

                    case 1: 
                        eofFlag = true;
                        break;
                }
            }

            // Rounds the range out to 4-byte bounds: a min of 0x9D000006 becomes 0x9D000004 and a
            // max of 0x9D00001A becomes 0x9D00001C. An aligned max stays put because of the outer
            // % 4.
            HexMinAddress -= HexMinAddress % 4;
            HexMaxAddress += (4 - HexMaxAddress % 4) % 4;

            VirtualStartAddress = HexMinAddress;
            FirmwareByteLength = HexMaxAddress - HexMinAddress;

            return eofFlag;
        }

        /// <summary>
        /// Marks each 256-byte sector that holds at least one byte other than 0xFF. It then sets
        /// StartSector and LastSector to the lowest and highest marked sectors and NumOfValidSector
        /// to the number marked; marks on sectors 3 and 5 give 3, 5 and 2. If no sector is marked,
        /// it returns false with HEX_DATA_IMAGE_ALL_BLANK.
        /// </summary>
        private bool UpdateSectorDataValidFlag()
        {
            bool haveValidData = false;

            StartSector = 0xFFFF;
            LastSector = 0xFFFF;
            NumOfValidSector = 0;
            SentSectorCount = 0;

            for (UInt32 sectorNum = 0; sectorNum < NUM_OF_SECTOR; sectorNum++)
            { 
                UInt32 sectorBase = sectorNum * SECTOR;
                UInt32 byteCount;

                // Stops at the first non-blank byte, so reaching SECTOR means the whole sector is
                // 0xFF.
                for (byteCount = 0; byteCount < SECTOR; byteCount++)
                    if (dataFlashImage[sectorBase + byteCount] != 0xFF)
                        break;

                if (byteCount != SECTOR)
                {
                    sectorDataValidFlag[sectorNum] = true;
                    haveValidData = true;
                }
                else
                {
                    sectorDataValidFlag[sectorNum] = false;
                }
            }

            if (!haveValidData)
            {
                HexLastErrorCode = HexErrorCode.HEX_DATA_IMAGE_ALL_BLANK;
                return haveValidData;
            }

            StartSector = 0xFFFF;
            LastSector = 0;
            for (Int32 Index = 0; Index < NUM_OF_SECTOR; Index++)
                if (sectorDataValidFlag[Index])
                {
                    if (Index < StartSector)
                        StartSector = (ushort)Index;

                    if (Index > LastSector)
                        LastSector = (ushort)Index;
                }

            for (UInt16 Index = StartSector; Index <= LastSector; Index++)
                if (sectorDataValidFlag[Index])
                    NumOfValidSector++;
            return haveValidData;
        }

        private byte[] GetRecordArray(int recordIndex)
        {

            int lineLength;

            List<byte> byteArray = new List<byte>();
            byte[] pData = new byte[1];

            if (recordIndex >= MAX_LINE_NUM)
                return null;

            lineLength = (int)(dataArrayHex[recordIndex][0] + 5);
            if (lineLength > MAX_BYTE_PER_LINE)
                return null;
            for (ushort byteIndex = 0; byteIndex < lineLength; byteIndex++)
            {
                pData[0] = dataArrayHex[recordIndex][byteIndex];
                byteArray.AddRange(pData);
            }
            return byteArray.ToArray();
        }

        /// <summary>
        /// Copies the next marked sector after SectorIndex into sectorData and counts it in
        /// SentSectorCount. It returns null when StartSector or LastSector is still 0xFFFF because
        /// no image is loaded, or when the stream has ended.
        /// </summary>
        public byte[] GetNextSector()
        {
            HexLastErrorCode = HexErrorCode.NO_ERROR;
            if (StartSector >= NUM_OF_SECTOR)
                HexLastErrorCode = HexErrorCode.UPDATE_SECTOR_DATA_START_SECTOR_OUT_OF_RANGE;
            else if (LastSector >= NUM_OF_SECTOR)
                HexLastErrorCode = HexErrorCode.UPDATE_SECTOR_DATA_LAST_SECTOR_OUT_OF_RANGE;
            else
            {
                if (SectorIndex == 0)
                    return null;
                
                // On the first call with a nonzero StartSector, the cursor is placed one below it
                // so the increment below lands on StartSector.
                if (SectorIndex == 0xFFFF)
                {
                    SectorIndex = StartSector;
                    if (StartSector != 0)
                        SectorIndex -= 1;
                }

                SectorIndex++;
                // Skips blank sectors that lie between StartSector and LastSector.
                for (; SectorIndex <= LastSector; SectorIndex++)
                    if (sectorDataValidFlag[SectorIndex])
                        break;

                // Past LastSector the cursor becomes 0, which makes later calls return null at the
                // check above.
                if (SectorIndex > LastSector)
                    SectorIndex = 0;
              
                if (sectorDataValidFlag[SectorIndex])
                {

                    UInt32 sectorBase = (UInt32)(SectorIndex * SECTOR);
                    for (UInt16 byteIndex = 0; byteIndex < SECTOR; byteIndex++)
                        sectorData[byteIndex] = dataFlashImage[sectorBase + byteIndex];
                    SentSectorCount++;
                    return sectorData;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs a 16-bit table CRC over every byte from StartSector to LastSector, blank sectors in
        /// between included, and stores it in CRCResult. For example, sectors 3 to 5 cover bytes
        /// 768 to 1535. It returns true once the CRC is computed, and false with CRCResult 0 when
        /// the span is empty or runs past the image.
        /// </summary>
        private bool CalculateHexDataCrc()
        {
            UInt32 t = 0;
            UInt16 crc = 0;
            bool crcError = false;
            UInt32 startByteOfHex = (UInt32)StartSector * SECTOR;
            UInt32 byteLengthOfData = ((uint)LastSector - (uint)StartSector + 1) * SECTOR;

            if (byteLengthOfData == 0 || (startByteOfHex + byteLengthOfData) > MAX_DATA_ARRAY)
            {
                CRCResult = 0;
                return crcError;
            }

            crcError = true;

            while (byteLengthOfData-- != 0)
            {
                // Each byte is taken four bits at a time, high nibble first: the top nibble of crc
                // is shifted out, XORed with the data nibble, and the table entry is folded in.
                t = (UInt32)((UInt32)crc >> 12) ^ ((UInt32)(dataFlashImage[startByteOfHex]) >> 4);
                crc = (UInt16)(crc_table[t & 0x0f] ^ ((UInt16)crc << 4));
                t = (UInt32)((UInt32)crc >> 12) ^ (UInt32)(dataFlashImage[startByteOfHex]);
                crc = (UInt16)(crc_table[t & 0x0f] ^ ((UInt16)crc << 4));
                startByteOfHex += 1;
            }
            CRCResult = (UInt16)(crc & 0xFFFF);
            return crcError;
        }

    }
}
