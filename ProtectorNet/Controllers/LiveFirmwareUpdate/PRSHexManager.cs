/*
 * Turns an Intel-hex file held as raw bytes into a 1 MB flash image, then hands that image out one
 * 256-byte sector at a time. Initialize splits the text into binary records in dataArrayHex.
 * DecodeHexData copies the data records into dataFlashImage, UpdateSectorDataValidFlag marks the
 * sectors holding anything other than 0xFF, and CalculateHexDataCrc computes one CRC over the span
 * from the first marked sector to the last. HexLoadedFlag becomes true only when all three steps
 * succeed. After a load, callers read StartSector, LastSector, NumOfValidSector and CRCResult,
 * then call GetNextSector repeatedly, using ResetSectorPointer to restart the walk.
 */
using System;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    /// <summary>
    /// Every buffer lives across calls: the image, the record rows and the sector flags are
    /// allocated on the first Initialize and reused by each later one, so an instance holds one
    /// firmware file at a time and nothing here synchronizes access.
    /// </summary>
    class PRSHexManager
    {
        // Define all static variables
        const uint SECTOR = (256);
        const uint KB = (1024);
        const uint MB = (1024 * KB);			// Number of data bytes to be read from external flash
        const uint MAX_DATA_ARRAY = (1024 * KB); // number of bytes to hold the data read from eFlash (1MB)
        /// <summary>
        /// Input of this length or larger is rejected with LOAD_DATA_SIZE_OUT_OF_RANGE before any
        /// parsing.
        /// </summary>
        const uint MAX_HEX_FILE_SIZE = (3145728); // 3MB
        /// <summary>
        /// NUM_OF_SECTOR times SECTOR (4096 × 256) equals MAX_DATA_ARRAY, so the sector scans cover
        /// the flash image exactly.
        /// </summary>
        const uint NUM_OF_SECTOR = (4096);
        /// <summary>
        /// Row count of dataArrayHex, one row per hex line, each row MAX_BYTE_PER_LINE bytes wide.
        /// </summary>
        const uint MAX_LINE_NUM = (131070);
        const uint MAX_BYTE_PER_LINE = (21);
        /// <summary>
        /// Data records whose computed address is at or above this value are skipped during
        /// decoding.
        /// </summary>
        const uint BOOT_SECTOR_BEGIN = (0xA0020000);
        /// <summary>
        /// Address that maps to index 0 of dataFlashImage.
        /// </summary>
        const uint APPLICATION_START = (0x9D020000);
        /// <summary>
        /// Sixteen entries indexed by a 4-bit value; CalculateHexDataCrc feeds each image byte
        /// through it as two nibbles, high nibble first.
        /// </summary>
        static readonly ushort[] crc_table = {
                          0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50A5, 0x60C6, 0x70E7,
                          0x8108, 0x9129, 0xA14A, 0xB16B, 0xC18C, 0xD1AD, 0xE1CE, 0xF1EF
        };



        /// <summary>
        /// Image in which 0xFF means erased; it is reset to all 0xFF on every Initialize, so only
        /// bytes from data records differ.
        /// </summary>
        byte[] dataFlashImage;
        /// <summary>
        /// Binary form of each hex line after its colon: byte count at index 0, address high and
        /// low bytes at 1 and 2, record type at 3, then the data bytes.
        /// </summary>
        byte[][] dataArrayHex;
        /// <summary>
        /// One flag per sector, true when the sector has at least one byte that is not 0xFF.
        /// </summary>
        bool[] sectorDataValidFlag;
        /// <summary>
        /// Shared output buffer: GetNextSector copies into it and returns this same array, so a
        /// caller's bytes change on the next call.
        /// </summary>
        public byte[] sectorData;

        bool _fieldsInit = false;
        public PRSHexManager()
        {
            //Intialize Flags
            this.HexLastErrorCode = HexErrorCode.NO_ERROR;
            // 0xFFFF means no sector has been handed out yet; GetNextSector starts from
            // StartSector when it sees this value.
            this.SectorIndex = 0xFFFF;
            this.SentSectorCount = 0;
        }


        public ushort SentSectorCount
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
        /// <summary>
        /// Set by DecodeHexData to HexMinAddress after it is rounded down to a multiple of 4.
        /// </summary>
        public UInt32 VirtualStartAddress
        {
            get;
            private set;
        }
        /// <summary>
        /// HexMaxAddress minus HexMinAddress, both taken after their adjustment at the end of
        /// DecodeHexData.
        /// </summary>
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
        /// <summary>
        /// One past the last data byte placed, computed as address plus byte count of the record
        /// that reaches highest.
        /// </summary>
        public UInt32 HexMaxAddress
        {
            get;
            private set;
        }
        public ushort SectorIndex
        {
            get;
            private set;
        }


        /// <summary>
        /// Restarts the sector walk without reparsing, so the same image can be sent again from
        /// StartSector.
        /// </summary>
        public void ResetSectorPointer()
        {
            this.SectorIndex = 0xFFFF;
            this.SentSectorCount = 0;
        }

        // This is the main public interface.  However, input to it is not validated.
        // if the input array happens to be a valid hex file it can be used to access the data
        public void Initialize(byte[] bArray)
        {
            int lineIndex;
            byte twoByte;

            // Allocation happens once per instance; later calls only reset contents, so the
            // sectorData array already handed to callers stays the same object.
            if (_fieldsInit == false)
            {
                this.dataFlashImage = new byte[MAX_DATA_ARRAY];
                this.dataArrayHex = new byte[MAX_LINE_NUM][];
                this.sectorDataValidFlag = new bool[NUM_OF_SECTOR];
                this.sectorData = new byte[SECTOR];

                for (int i = 0; i < MAX_LINE_NUM; i++)
                    this.dataArrayHex[i] = new byte[MAX_BYTE_PER_LINE];

                for (int i = 0; i < sectorData.Length; i++)
                    sectorData[i] = 0xFF;

                _fieldsInit = true;
            }

            // Every load starts from an erased image, so bytes of a previously loaded file cannot
            // remain in sectors that this file does not cover.
            for (int i = 0; i < this.dataFlashImage.Length; i++)
                dataFlashImage[i] = 0xff;
            for (int i = 0; i < this.sectorData.Length; i++)
                sectorData[i] = 0xFF;



            this.HexLastErrorCode = HexErrorCode.NO_ERROR;
            this.HexTotalLines = 0;
            this.HexMinAddress = this.HexMaxAddress = 0;
            this.HexLoadedFlag = false;
            this.StartSector = this.LastSector = 0xFFFF;
            this.NumOfValidSector = 0;

            this.SectorIndex = 0xFFFF;
            this.SentSectorCount = 0;


            if (bArray.Length >= MAX_HEX_FILE_SIZE)
            {
                // Hex file too big to hold
                this.HexLastErrorCode = HexErrorCode.LOAD_DATA_SIZE_OUT_OF_RANGE;
                return;
            }

            // Parse intel hex file into hex lines.  File format is:
            //  - hex lines seperated by CRLF
            //  - contiguous stream of hex bytes is as follows
            //    When decoding it, every two converted hex bytes will be 1 hex byte.  

            lineIndex = 0xFFFF;
            // lineIndex is 0xFFFF while a colon is expected, and otherwise counts the bytes
            // written into the current record row; a '\n' ends the record and increments
            // HexTotalLines, and a last line with no newline is counted after the loop.
            for (int charIndex = 0; charIndex < bArray.Length; charIndex++)
            {
                if (lineIndex == 0xFFFF)
                {
                    // All lines must begin with a colon
                    if (bArray[charIndex] != ':')
                    {
                        this.HexLastErrorCode = HexErrorCode.HEX_FILE_FORMAT_ERROR;
                        this.HexTotalLines = 0;
                        return;
                    }
                    else
                        lineIndex = 0;
                }

                // Dont care about CR, continue to next characters
                else if (bArray[charIndex] == '\r')
                {
                    continue;
                }

                //Detect end of line and break contiguous byte stream because every line is seperated by colons
                else if (bArray[charIndex] == '\n')
                {
                    this.HexTotalLines++;
                    lineIndex = 0xFFFF;
                    continue;
                }

                else
                {
                    // A hex digit needs its partner; a lone digit at the end of the input is a
                    // format error and clears the line count.
                    if (charIndex + 1 >= bArray.Length)
                    {
                        this.HexLastErrorCode = HexErrorCode.HEX_FILE_FORMAT_ERROR;
                        this.HexTotalLines = 0;
                        return;
                    }
                    // Converts an ASCII hex pair to one byte, high digit first: for "1F", '1'
                    // gives 0x10 and 'F' adds 15, giving 0x1F.
                    if (bArray[charIndex] >= 'a')
                        twoByte = (byte)((bArray[charIndex] + 10 - 'a') << 4);
                    else if (bArray[charIndex] >= 'A')
                        twoByte = (byte)((bArray[charIndex] + 10 - 'A') << 4);
                    else
                        twoByte = (byte)((bArray[charIndex] - '0') << 4);

                    charIndex++;

                    if (bArray[charIndex] >= 'a')
                        twoByte += (byte)(bArray[charIndex] + 10 - 'a');
                    else if (bArray[charIndex] >= 'A')
                        twoByte += (byte)(bArray[charIndex] + 10 - 'A');
                    else
                        twoByte += (byte)(bArray[charIndex] - '0');

                    // Add the byte to Hex Array
                    if (lineIndex >= MAX_BYTE_PER_LINE)
                    {
                        this.HexLastErrorCode = HexErrorCode.HEX_FILE_FORMAT_ERROR;
                        this.HexTotalLines = 0;
                        return;
                    }
                    this.dataArrayHex[this.HexTotalLines][lineIndex] = twoByte;

                    lineIndex++;
                }
            }

            if (lineIndex != 0xFFFF && lineIndex > 0)
                this.HexTotalLines++;


            // The three steps run in order and stop at the first failure, since each one uses what
            // the previous one filled in.
            if (this.DecodeHexData() == true)
                if (this.UpdateSectorDataValidFlag() == true)
                    if (this.CalculateHexDataCrc() == true)
                    {
                        this.HexLoadedFlag = true;
                        return;

                    }

            this.HexLoadedFlag = false;
            return;

        }

        /// <summary>
        /// Walks the counted lines, tracks the upper address from type 4 records, and copies type 0
        /// data into dataFlashImage while recording the lowest and highest addresses. Returns true
        /// only when a type 1 end record was seen, and that failure sets no error code.
        /// </summary>
        private bool DecodeHexData()
        {
            UInt32 address;
            byte tempByte;
            bool fileEndFlag = false;
            UInt32 tempUpAddress = 0, tempLowAddress = 0;

            // set up the max and min address to impossibly low and hight numbers

            HexMinAddress = 0xFFFFFFFF;
            // The minimum starts at all ones so that the first data record always lowers it.
            HexMaxAddress = 0;

            if (HexTotalLines == 0)
            {
                HexLastErrorCode = (HexErrorCode.HEX_FILE_DECODE_ERROR);
                return false;
            }

            for (int line = 0; line < HexTotalLines; line++)
            {
                // Decode hex line
                byte byteCnt = dataArrayHex[line][0];
                UInt32 tempAddress = (UInt32)(dataArrayHex[line][1]);
                tempAddress <<= 8;
                tempAddress += (UInt32)(dataArrayHex[line][2]);

                // Retrieve hex line type
                byte hexLineType = dataArrayHex[line][3];

                switch (hexLineType)
                {
                    case 0:		// Data line type
                        // Example: after a type 4 record with data 0x1D 0x02, tempLowAddress is
                        // 0x1D020000; a data record at offset 0x0010 then gives 0x1D020010, the OR
                        // below turns it into 0x9D020010, and its image index is 0x10.
                        tempAddress += tempLowAddress + tempUpAddress;		// Add optional expand address
                        address = tempAddress | 0x80000000;    // Add Kseg0 paging address
                        if (address < BOOT_SECTOR_BEGIN)
                        {
                            if (HexMaxAddress < (address + byteCnt))
                                HexMaxAddress = address + byteCnt;
                            if (HexMinAddress > address)
                                HexMinAddress = address;

                            // Addresses below APPLICATION_START wrap to a large unsigned index
                            // here and fail the bounds check below, so their bytes are dropped.
                            uint flashDataIndex = (uint)(address - APPLICATION_START);	// Compute file image index

                            for (int i = 0; i < byteCnt; i++)
                            {
                                if ((flashDataIndex + i) < MAX_DATA_ARRAY)
                                // read the data from the line and store it into program flash image
                                {
                                    this.dataFlashImage[flashDataIndex + i] = dataArrayHex[line][4 + i];
                                }
                            }
                        }

                        break;

                    case 2:		// Extended data line type
                        tempByte = 0;
                        tempUpAddress = (UInt32)(dataArrayHex[line][4 + tempByte]) << 12;

                        tempByte++;
                        tempUpAddress |= (UInt32)(dataArrayHex[line][4 + tempByte]) << 4;

                        break;

                    // Data bytes 4 and 5 become bits 31 to 16 of the offset that is added to every
                    // later data record until the next type 4 record.
                    case 4:		// High 16 bits line type
                        tempByte = 0;
                        tempLowAddress = (UInt32)(dataArrayHex[line][4 + tempByte]) << 24;
                        tempLowAddress &= 0xFF000000;

                        tempByte++;
                        tempLowAddress |= (UInt32)(dataArrayHex[line][4 + tempByte]) << 16;
                        tempLowAddress &= 0xFFFF0000;

                        break;

                    case 1:		// End of hex file
                        fileEndFlag = true;
                        break;

                }

            }

            // Subtracting the remainder rounds the minimum down to a multiple of 4; for example,
            // 0x9D020006 becomes 0x9D020004.
            HexMinAddress -= HexMinAddress % 4;
            HexMaxAddress += (4 - HexMaxAddress % 4) % 4;
            this.VirtualStartAddress = HexMinAddress;
            this.FirmwareByteLength = HexMaxAddress - HexMinAddress;


            return fileEndFlag;
        }

        /// <summary>
        /// Flags each 256-byte sector of the image and fails with HEX_DATA_IMAGE_ALL_BLANK when
        /// none holds data. Otherwise it sets StartSector and LastSector to the first and last
        /// flagged sectors and NumOfValidSector to the number flagged. Example: data in sectors 0,
        /// 1 and 5 gives StartSector 0, LastSector 5 and NumOfValidSector 3.
        /// </summary>
        private bool UpdateSectorDataValidFlag()
        {
            bool hasValidData = false;
            StartSector = 0xFFFF;
            LastSector = 0xFFFF;
            NumOfValidSector = 0;
            SentSectorCount = 0;

            UInt32 startIndex;
            // Check all sectors
            UInt32 sectorIndex = 0;
            for (; sectorIndex < NUM_OF_SECTOR; sectorIndex++)
            {
                uint j = 0;
                startIndex = sectorIndex * SECTOR;
                for (j = 0; j < SECTOR; j++)
                {
                    // Break if one byte does not equal 0xFF
                    if (dataFlashImage[startIndex + j] != 0xFF)
                        break;
                }

                // Mark accordingly on sector
                // If program reaches the end of sector loop without break, all bytes == 0xFF
                if (j == SECTOR)
                {
                    sectorDataValidFlag[sectorIndex] = false;
                }

                else
                {
                    sectorDataValidFlag[sectorIndex] = true;
                    hasValidData = true;
                }
            }

            if (!hasValidData)
            {
                HexLastErrorCode = HexErrorCode.HEX_DATA_IMAGE_ALL_BLANK;
                return false;
            }

            // Reset so the scan below can only lower StartSector and raise LastSector; at least
            // one flag is set by this point, so both end up in range.
            StartSector = 0xFFFF;
            LastSector = 0;

            // Find potential first and lase sector containing valid data
            for (int i = 0; i < NUM_OF_SECTOR; i++)
            {
                if (sectorDataValidFlag[i])
                {
                    if (i < StartSector)
                        StartSector = (ushort)i;
                    if (i > LastSector)
                        LastSector = (ushort)i;
                }
            }

            // For every sectors from start to last sector
            // Count the number of valid sector total
            for (UInt16 j = StartSector; j <= LastSector; j++)
            {
                if (sectorDataValidFlag[j])
                    NumOfValidSector++;
            }


            return true;
        }

        private byte[] GetRecordArray(int recordIndex)
        {
            UInt32 totalBytes, dataIndex;
            System.Collections.Generic.List<byte> tempArray = new System.Collections.Generic.List<byte>();
            byte[] singleByte = new byte[1];



            if (recordIndex >= MAX_LINE_NUM)
                return null;

            totalBytes = (UInt32)(dataArrayHex[recordIndex][0] + 5);	// Add 5 for added new address bytes
            for (dataIndex = 0; dataIndex < totalBytes; dataIndex++)
            {
                singleByte[0] = dataArrayHex[recordIndex][dataIndex];
                tempArray.AddRange(singleByte);
            }

            return tempArray.ToArray();
        }



        //  This is called after the PC has already send out the details of the update
        //  It returns 1 sector at a time.
        public byte[] GetNextSector()
        {
            // Returns the next flagged sector between StartSector and LastSector, or null once the
            // walk has passed LastSector. SectorIndex keeps the position between calls: 0xFFFF
            // before the first call, 0 once the walk is finished. Example with sectors 3, 4 and 7
            // flagged: the calls return sectors 3, 4 and 7; the next call moves past 7, sets
            // SectorIndex to 0 and returns null because sector 0 is not flagged; every later call
            // returns null at the check for 0.
            this.HexLastErrorCode = HexErrorCode.NO_ERROR;

            // An all-blank load leaves StartSector and LastSector at 0xFFFF, and these checks turn
            // that into an error code.
            if (StartSector >= NUM_OF_SECTOR)
            {
                this.HexLastErrorCode = HexErrorCode.UPDATE_SECTOR_DATA_START_SECTOR_OUT_OF_RANGE;
                return null;
            }

            if (LastSector >= NUM_OF_SECTOR)
            {
                HexLastErrorCode = HexErrorCode.UPDATE_SECTOR_DATA_LAST_SECTOR_OUT_OF_RANGE;
                return null;
            }


            // Used to check whether all sectors have been sent

            if (SectorIndex == 0)
                return null;

            if (SectorIndex == 0xFFFF)
            {
                // Starting one before StartSector lets the increment below land on StartSector
                // itself.
                SectorIndex = StartSector;

                if (StartSector != 0)
                    SectorIndex--;
            }

            // Find next sector containing valid data
            SectorIndex++;
            for (; SectorIndex <= LastSector; SectorIndex++)
            {
                if (sectorDataValidFlag[SectorIndex])
                    break;
            }

            // Scan from first to last, done
            if (SectorIndex > LastSector)
                SectorIndex = 0;


            // This flag check also decides the result right after the walk ends, when SectorIndex
            // has just become 0.
            if (sectorDataValidFlag[SectorIndex])
            {
                UInt32 sectorByteIndex = SectorIndex * SECTOR;

                // Fill sectorData up
                for (int i = 0; i < SECTOR; i++)
                    sectorData[i] = dataFlashImage[sectorByteIndex + i];



                // Counts sectors handed out since the last reset; Initialize, ResetSectorPointer
                // and UpdateSectorDataValidFlag set it back to 0.
                SentSectorCount++;

                return sectorData;
            }


            return null;
        }

        /// <summary>
        /// Computes a 16-bit CRC, starting from 0, over every byte from the start of StartSector to
        /// the end of LastSector, with blank sectors in between included as 0xFF bytes. When the
        /// span is empty or runs past the image, it sets CRCResult to 0 and returns false without
        /// setting an error code.
        /// </summary>
        private bool CalculateHexDataCrc()
        {
            UInt32 temp = 0;
            ushort xorResult = 0;
            bool errorFlag = false;

            UInt32 sectorByteIndex = (uint)(StartSector * SECTOR);							// Compute start index of real data image
            UInt32 byteCrcLength = (uint)((LastSector - StartSector + 1) * SECTOR);		// Compute number of bytes to do CRC
            if (byteCrcLength == 0 || (sectorByteIndex + byteCrcLength) > MAX_DATA_ARRAY)
            {
                this.CRCResult = 0;
                return false;
            }

            errorFlag = true;			// Assume OK

            while (byteCrcLength-- > 0)
            {
                // Each byte takes two steps: the top nibble of the running value XOR a data nibble
                // picks a table entry, which is XORed with the running value shifted left by 4;
                // the high data nibble goes first, then the low one.
                temp = (UInt32)(xorResult >> 12) ^ (UInt32)(dataFlashImage[sectorByteIndex] >> 4);
                xorResult = (ushort)(crc_table[temp & 0x0F] ^ (xorResult << 4));

                temp = (UInt32)(xorResult >> 12) ^ dataFlashImage[sectorByteIndex];
                xorResult = (ushort)(crc_table[temp & 0x0F] ^ (xorResult << 4));

                sectorByteIndex++;
            }

            // Set up CRCResult
            CRCResult = (ushort)(xorResult & 0xffff);
            return errorFlag;

        }
    }
}
