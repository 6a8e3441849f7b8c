/*
 * Packs card holders into an image of panel memory (106 banks of 128 sectors of 256 bytes) and
 * turns that image into table packets. PopulateDataArray must run first. It groups the
 * site-code-ordered users so each site code starts on its own bank, writes a 32-byte record per
 * user into banks 0 to 97, and writes a 4-byte index entry per site code into banks 98 to 105. It
 * then turns per-sector "populated" flags into word counts and per-bank sector counts.
 * GetTablePackets walks those counts through GetTheNextBankSector and emits one packet per
 * populated sector, in bank then sector order.
 */
using Newtonsoft.Json;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
	public class ODMAperioUserTableFormatter : MultiBankTableFormatter<ODMUserTable,ODMAperioUserTableCollection>
	{
		/// <summary>
		/// Everything starts empty: site-code entries get the 0xff bank sentinel, every table byte
		/// is 0xff so later size scans can find the end of data, and all word and sector counts are
		/// zero.
		/// </summary>
		public ODMAperioUserTableFormatter(uint panelId) : base(panelId)
		{
			//Initialize the array
			for(int i=0; i < 65536; i++)
			{
				this.siteCodeArray[i].bankNum = 0xff;
				this.siteCodeArray[i].numOfSiteCodeUsers =0xffffff;
			}

			for(int i=0; i < BANK_COUNT; i++)
			{
				for(int j=0; j < 128; j++)
				{
					for(int k=0; k < 256; k++)
					{
						// (i<<15)+(j<<8)+k is bank*32768 + sector*256 + byte, so 106 banks fill
						// the 3473408-byte buffers exactly.
						this.userTableRawByte[(i<<15)+(j<<8)+k]=0xff;
						this.userNameTableRawByte[(i<<15)+(j<<8)+k]=0xff;
					}
				}
			} //End for


			// The count arrays are sized for 128 banks, so all 128 are cleared, not only the 106
			// in use.
			for(int i=0; i < 128; i++)
			{
				numOfValidSectorsInBank[i]=0;
				for(int j=0; j < 128; j++)
				{
					this.numOfValidWordsInSector[(i<<7)+j]=0;
					this.numOfValidWordsInSector2[(i<<7)+j]=0;
				}
			}
		}

		//Used for overriding methods to custom make Table Packet x BT model
		public override IEnumerable<TablePacket> GetTablePackets()
		{
			// The walk starts at bank 0 sector 0. After that the position comes only from
			// GetTheNextBankSector, and the loop ends when it returns null; with nothing populated
			// the list comes back empty.
			byte currentBank = 0;
			byte currentSector = 0;
			
			List<TablePacket> packets = new List<TablePacket>();
			Tuple<byte,byte> theNextBankSector = null;

			//TablePacket SequenceNumber
			uint sequence = 1;
			
			do
			{
				if ( theNextBankSector != null )
				{
					currentBank = theNextBankSector.Item1;
					currentSector = theNextBankSector.Item2;
				}

				//Build User Table Bank Data Packets
				if ( numOfValidWordsInSector[(currentBank<<7)+currentSector] != 0) //Don't build packet if not populated
				{
					// The header is bank, sector, the bank's sector count and the sector's word
					// count. The sequence number advances on every step, including a step whose
					// sector has no words, so sequence numbers can skip a value.
					TablePacket tp = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserTable, PanelPacketType.UpdateFlashUserTable_Ack, PanelPacketType.UpdateFlashUserTable_Nack, sequence);

					//Make Header
					byte[] packetHeader = new byte[] {
						currentBank, 
						currentSector, 
						numOfValidSectorsInBank[currentBank],
						numOfValidWordsInSector[(currentBank<<7)+currentSector]
					};

					//Initialize in the data
					tp.InitPayloadBuffer(packetHeader.Length,(ushort)(numOfValidWordsInSector[(currentBank<<7)+currentSector]*2));

					//Make Payload
					byte[] payload = new byte[numOfValidWordsInSector[(currentBank<<7)+currentSector] * 2];
					// The payload is that many 16-bit words taken from the start of the sector;
					// for example 48 words at bank 2 sector 1 copies 96 bytes from offset
					// 65536+256.
					for (int i=0; i < payload.Length; i++)
						payload[i] = this.userTableRawByte[(currentBank<<15)+(currentSector<<8)+i];

					tp.SetPayloadHeader(packetHeader);
					tp.SetPayload(payload);
					tp.SetPacketIdentifiers(sequence,currentBank,currentSector);
					packets.Add(tp);
					
				}

				//Setup next bank to send
				var utbs = GetTheNextBankSector(currentBank,currentSector);

				// Getting the same position twice in a row would repeat forever, so the walk stops
				// with an exception instead.
				if ( utbs != null && theNextBankSector != null  && utbs.Item1 == theNextBankSector.Item1 && utbs.Item2 == theNextBankSector.Item2)
					throw new System.Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

				theNextBankSector = utbs;

				sequence++;

			}while(theNextBankSector != null);
			
			return packets;
		}

		/// <summary>
		/// GetTheNextBankSector method determines what bank and sector to fetch for data given a
		/// Bank and sector; returns null when no further populated bank exists.
		/// </summary>
		/// <param name="bank"></param>
		/// <param name="sector"></param>
		/// <returns></returns>
		public Tuple<byte,byte> GetTheNextBankSector(byte bank, byte sector)
		{
			//Bump Count if limits were hit
			if ( bank >= BANK_COUNT) //They've exceeded the Bank limit
				return null;
			
			// The walk stays in this bank while the next sector is below the bank's sector count
			// and has words. In a bank with 3 sectors, sector 1 yields sector 2, while sector 2
			// falls through to the next bank.
			if(numOfValidSectorsInBank[(int)bank] > (sector+1))
			{
				sector++;
				if (numOfValidWordsInSector[(bank<<7)+sector] != 0)
					return new Tuple<byte,byte>(bank,sector);
			}

			//move onto the next bank and get the bank and sector from there	
			bank++;
			// Returns sector 0 of the first later bank that has any sectors. PopulateDataArray
			// keeps each bank's sectors contiguous from 0, so that sector holds data or padding.
			sector = 0;
			
			//Bump Count if limits were hit
			if ( bank >= BANK_COUNT) //They've exceeded the Bank limit
				return null;

			for (; bank < BANK_COUNT; bank++)
			{
				if (numOfValidSectorsInBank[(int)bank] != 0)
					return new Tuple<byte, byte>(bank, sector);
			}

			return null;
		}//End of GetTheNextBankSector()

		public const int START_BANK = 0;
		public const int BANK_COUNT= 106;
		public const int UT_START_BANK= 0;
		public const int UT_BANK_COUNT = 98;
		/// <summary>
		/// Banks 0 to 97 hold user records and banks 98 to 105 the site-code index. Eight banks of
		/// 32768 bytes give 65536 four-byte entries, one per possible site code.
		/// </summary>
		public const int SCT_START_BANK= UT_START_BANK+UT_BANK_COUNT;
		public const int SCT_BANK_COUNT = 8;

		/// <summary>
		/// These flags fill the upper four bits of a user's security byte; the low four bits carry
		/// SecurityLevel.
		/// </summary>
		[Flags]
		public enum UserSecuritySettings : short
		{
			IsMaster					= 0x80,
			IsSupervisor				= 0x40,
			IsSecurity					= 0x20,
			HasTripleSwipe				= 0x10
			//4-Bits to use for a Security Level
		}

		/// <summary>
		/// This is the option byte of a user record; USER_ENABLED is set on every record written.
		/// </summary>
		[Flags]
		public enum UserOptions : short
		{
			USER_ENABLED				= 0x80,
			DisengageEmergencyAlarm		= 0x04,
			HandicapEnabled				= 0x02,
			FirstCardIn					= 0x01
		}

		/// <summary>
		/// Index entry per site code: the first bank of its users (0xff when unused) and its user
		/// count, of which only the low 24 bits are written to the panel.
		/// </summary>
		public struct SiteCodeFormat
		{
			public byte bankNum { get; set; }
			public uint numOfSiteCodeUsers { get; set; }
		}

		/// <summary>
		/// Holds the highest bank with any sectors over all banks and the index of its last sector;
		/// the pair below does the same over user banks only. Both stay 0 when no bank has sectors.
		/// </summary>
		protected byte lastBankNumber;
		protected byte lastSectorNumberOfTheLastBank;

		protected byte lastBankNumber2;
		protected byte lastSectorNumberOfTheLastBank2;

		/// <summary>
		/// The array is indexed directly by site code, so site codes must be 0 to 65535.
		/// </summary>
		protected SiteCodeFormat[] siteCodeArray					= new SiteCodeFormat[65536];
		protected byte[] userTableRawByte							= new byte[3473408];
		protected byte[] userNameTableRawByte						= new byte[3473408];

		protected byte[] numOfValidSectorsInBank					= new byte[128];
		/// <summary>
		/// One entry per bank and sector, at (bank&lt;&lt;7)+sector. PopulateDataArray first stores
		/// 1 as a populated flag, then replaces it with the sector's length in 16-bit words; the
		/// second array does the same for the name table.
		/// </summary>
		protected byte[] numOfValidWordsInSector					= new byte[16384];
		protected byte[] numOfValidWordsInSector2					= new byte[16384];

		//Initialize all the Bank Numbers and "Number of Sector Site Code and Users" values to By 0xff and 0xffffff respectively.
		
		/// <summary>
		/// Section (1.1)
		/// Populate the siteCodeArray in struct list that are part of user
		/// the fields  bankNum and numOfSiteCodeUsers
		/// These contain the bank number and the number of users for each so they can 
		/// progress in sequential listing of users the Panel expects to receive.
		/// </summary>
		/// <param name="data"></param>
		public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMAperioUserTableCollection data)
		{
			// The grouping below relies on this order putting users with equal site codes next to
			// each other.
			var ordered_collection = data.AsOrdered();
			ODMUserTable[] users = ordered_collection.ToArray();

			//Records come ordered by site code from the collection
			bool gaveUp = false;
			// Starts at 1 for the first run and gains one at each site-code change, so it stays 1
			// for empty input.
			int numberOfDistinctSiteCodes = 1;
			
			int i = 0; //row iteration
			int j=0;  //populate user field iteration

			//((SECTION 1.1))
			//Note if sitecode and user counts exceed the Maximum number of SiteCode and User combinations 
			//supported by the panel, an exception is thrown
			int users_count = users.Length;
			int currentBankNumber = 0;
			
			// Section 1.1 gives each run of equal site codes a starting bank; j ends on the first
			// row of the next run, so i jumps there.
			for( ; i < users_count; i=j)
			{
				int numberOfUsersWithCommonSiteCode=0;

				siteCodeArray[users[i].SiteCode!.Value].bankNum = (byte)currentBankNumber;
				numberOfUsersWithCommonSiteCode++;

				//each row is record of the user information
				for (j=i+1; j < users.Length; j++)
				{
					if (users[j].SiteCode == users[i].SiteCode)
					{
						numberOfUsersWithCommonSiteCode++;
					}
					else
					{
						numberOfDistinctSiteCodes++;
						break; //jump to scope of back to initial loop
					}
				}

				siteCodeArray[users[i].SiteCode!.Value].numOfSiteCodeUsers = (uint)numberOfUsersWithCommonSiteCode;

				// A bank holds 1024 records of 32 bytes and each site code starts on a fresh bank,
				// so a run takes count/1024+1 banks. Starting at bank 5, 100 users take bank 5
				// only, 1500 users take banks 5 and 6, and 1024 users also reserve two banks.
				currentBankNumber += numberOfUsersWithCommonSiteCode/1024; //1024 is the number of Site Codes for users a Bank can have
											//this code adds to the banknumber that it determined
											//is holding the sitecode and user count depending on the
											//number of users associated with the sitecode

				//Bump the Current Bank Number by 1 (always)
				//whether if the Bank is used or  not
				if ( ++currentBankNumber > UT_BANK_COUNT || (currentBankNumber == UT_BANK_COUNT && j < users_count) )
				{
					// This is set when a run goes past bank 97, or when the bank counter reaches
					// UT_BANK_COUNT while more runs remain.
					gaveUp = true;
					break; //break out of loop, status will trigger after if statement
				}
					 
			} //End outside for
			//((END SECTION 1.1))

			//Make sure we didn't exceed the maximum number of Site Code and User Combinations
			if ((numberOfDistinctSiteCodes > UT_BANK_COUNT) || (gaveUp == true) )
				throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");


			//(2.2) Now we move the cardholders data in
			//this is where we move the users into their respective banks that make-up their
			//user table so we can send to Access Panel configuration

			uint numberOfUsersWithOriginalCommonSiteCode=0;
			uint counter = 0;
			i=0;

			//((SECTION 2.2))
			for ( ; i < users_count; i += (int)numberOfUsersWithOriginalCommonSiteCode)
			{
				//Current Sitecode and Number of users for array
				numberOfUsersWithOriginalCommonSiteCode = siteCodeArray[users[i].SiteCode!.Value].numOfSiteCodeUsers;

				// Section 2.2 reuses the run counts from 1.1 to step through the same runs.
				// counter is an absolute byte offset starting at the run's first bank, so bank 3
				// gives 98304.
				counter = (uint)((siteCodeArray[users[i].SiteCode!.Value].bankNum)* 32768); //32768 is the number of sectors in a bank times the size of the sector which equals the starting offset of the bank

				for (j=0; j < numberOfUsersWithOriginalCommonSiteCode; j++)
				{
					int usersRowIndex = i+j;
					//Get this user's card number
					uint cardNumber = (uint)users[usersRowIndex].CardNumber!.Value;

					// Each record is 32 bytes: card number (4, low byte first), security (1),
					// start date (3), options (1), expiry (3), PIN (4), then a schedule byte and a
					// holiday-group byte for each of readers 1 to 8. Eight records fill a 256-byte
					// sector exactly, so no record spans two sectors.
					userTableRawByte[counter++]=(byte)cardNumber;
					userTableRawByte[counter++]=(byte)(cardNumber>>8);
					userTableRawByte[counter++]=(byte)(cardNumber>>16);
					userTableRawByte[counter++]=(byte)(cardNumber>>24);
				
					//Security Access Level structure
					//bit 7= Master
					//bit 6= Supervisor
					//bit 5= Security
					//bit 4=  Triple Swipe
					//bits 0 through 3 are the 4-bit security level

					UserSecuritySettings settings = 0;

					if (users[usersRowIndex].IsMaster)
						settings |= UserSecuritySettings.IsMaster;

					if (users[usersRowIndex].IsSupervisor)
						settings |= UserSecuritySettings.IsSupervisor;

					if (users[usersRowIndex].IsSecurity)
						settings |= UserSecuritySettings.IsSecurity;

					if (users[usersRowIndex].CanTripleSwipe)
						settings |= UserSecuritySettings.HasTripleSwipe;
					
					// SecurityLevel is ORed in unmasked, so only values 0 to 15 leave the flag
					// bits untouched.
					int security = (byte)settings | (byte)users[usersRowIndex].SecurityLevel; //Security level can only be four bits of this byte size

					userTableRawByte[counter++]=(byte)security;

					//Started On
					//Make sure it's not null
					if (users[usersRowIndex].StartedOn != null)
					{
						// Dates are stored as day, month and years since 2000, with years before
						// 2000 written as 0; 15 March 2024 gives 15, 3, 24.
						userTableRawByte[counter++]=(byte)users[usersRowIndex].StartedOn.Value.Day;
						userTableRawByte[counter++]=(byte)users[usersRowIndex].StartedOn.Value.Month;
						userTableRawByte[counter++]=(byte)((users[usersRowIndex].StartedOn.Value.Year<2000) ? 0:(users[usersRowIndex].StartedOn.Value.Year-2000));
					}
					else
					{
						// A missing start date becomes 1 January 2012 (bytes 1, 1, 12) and is also
						// assigned to the user's StartedOn.
						users[usersRowIndex].StartedOn = new DateTime(2012,1,1);
						userTableRawByte[counter++]=(byte)users[usersRowIndex].StartedOn.Value.Day;
						userTableRawByte[counter++]=(byte)users[usersRowIndex].StartedOn.Value.Month;
						userTableRawByte[counter++]=(byte)((users[usersRowIndex].StartedOn.Value.Year<2000) ? 0:(users[usersRowIndex].StartedOn.Value.Year-2000));
					}

					UserOptions options = 0;

					if (users[usersRowIndex].FirstCardInEnabled)
						options |= UserOptions.FirstCardIn;

					if (users[usersRowIndex].HandicapOpener)
						options |= UserOptions.HandicapEnabled;

					if (users[usersRowIndex].CanDisengageEmergencyAlarm)
						options |= UserOptions.DisengageEmergencyAlarm;

					options |= UserOptions.USER_ENABLED; //do the 0x80

					userTableRawByte[counter++]=(byte)options;

					//Expires On
					//Make sure it's not null
					if (users[usersRowIndex].ExpiresOn != null)
					{
						userTableRawByte[counter++]=(byte)users[usersRowIndex].ExpiresOn.Value.Day;
						userTableRawByte[counter++]=(byte)users[usersRowIndex].ExpiresOn.Value.Month;
						userTableRawByte[counter++]=(byte)((users[usersRowIndex].ExpiresOn.Value.Year<2000) ? 0:(users[usersRowIndex].ExpiresOn.Value.Year-2000));
					}
					else
					{
						// A missing expiry becomes 1 January 2099 (bytes 1, 1, 99) and is also
						// assigned to ExpiresOn.
						users[usersRowIndex].ExpiresOn = new DateTime(2099,1,1);
						userTableRawByte[counter++]=(byte)users[usersRowIndex].ExpiresOn.Value.Day;
						userTableRawByte[counter++]=(byte)users[usersRowIndex].ExpiresOn.Value.Month;
						userTableRawByte[counter++]=(byte)((users[usersRowIndex].ExpiresOn.Value.Year<2000) ? 0:(users[usersRowIndex].ExpiresOn.Value.Year-2000));
					}

					//PIN Number
					cardNumber = (uint)users[usersRowIndex].UserPinNumber!.Value;
					// The PIN goes low byte first, like the card number. In the reader bytes that
					// follow, a negative or null value is written as 0, because a lifted >= on
					// null is false.
					userTableRawByte[counter++]=(byte)cardNumber;
					userTableRawByte[counter++]=(byte)(cardNumber>>8);
					userTableRawByte[counter++]=(byte)(cardNumber>>16);
					userTableRawByte[counter++]=(byte)(cardNumber>>24);				
					
					//Time Zone Reader #1
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader1>=0) ? users[usersRowIndex].TimeZoneReader1!.Value:0);
					
					//User Holiday Group Reader #1
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader1>=0 ) ? users[usersRowIndex].UserHolidayGroupReader1!.Value:0);
					
					//Time Zone Reader #2
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader2>=0 ) ? users[usersRowIndex].TimeZoneReader2!.Value:0); 
					
					//User Holiday Group Reader #2
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader2>=0) ? users[usersRowIndex].UserHolidayGroupReader2!.Value:0) ;

					//Time Zone Reader #3
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader3>=0) ? users[usersRowIndex].TimeZoneReader3!.Value:0);
					
					//User Holiday Group Reader #3
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader3 >=0) ? users[usersRowIndex].UserHolidayGroupReader3!.Value:0);
					
					//Time Zone Reader #4
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader4>=0) ? users[usersRowIndex].TimeZoneReader4!.Value:0);
					
					//User Holiday Group Reader #4
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader4>=0) ? users[usersRowIndex].UserHolidayGroupReader4!.Value:0);
					
					//Time Zone Reader #5
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader5>=0) ? users[usersRowIndex].TimeZoneReader5!.Value:0);
					
					//User Holiday Group Reader #5
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader5>=0) ? users[usersRowIndex].UserHolidayGroupReader5!.Value:0);
					
					//Time Zone Reader #6
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader6>=0) ? users[usersRowIndex].TimeZoneReader6!.Value:0);

					//User Holiday Group Reader #6						
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader6>=0) ? users[usersRowIndex].UserHolidayGroupReader6!.Value:0);
					
					//Time Zone Reader #7
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader7 >=0) ? users[usersRowIndex].TimeZoneReader7!.Value:0); 
					
					//User Holiday Group Reader #7
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader7>=0) ? users[usersRowIndex].UserHolidayGroupReader7!.Value:0);

					//Time Zone Reader #8
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].TimeZoneReader8>=0) ? users[usersRowIndex].TimeZoneReader8!.Value:0);
					
					//User Holiday Group Reader #8
					userTableRawByte[counter++]=(byte)((users[usersRowIndex].UserHolidayGroupReader8>=0) ? users[usersRowIndex].UserHolidayGroupReader8!.Value:0);

					
					//"Number of Valid Words In Each Table Sector"
					numOfValidWordsInSector[(counter-1)/256] = 1;
					// (counter-1)/256 is the absolute sector holding the record's last byte, which
					// equals the (bank<<7)+sector index. The first record of bank 3 ends at byte
					// 98335, which flags entry 384 (bank 3 sector 0).
					numOfValidWordsInSector2[(counter-1)/256] = 1;
				} //End of nested for

			} //End of outside for //((END SECTION 2.2))
			
			//
			//Scan the site code array and write every used site code into the site code table banks
			//and mark the sectors in numOfValidWordsInSector as present in the bank line up
			for (i=0; i < 1024; i++)
			{
				// Each 256-byte index sector holds 64 four-byte entries, so byte j of sector i
				// belongs to site code i*64+j/4; site code 130 lands in sector 2 at byte 8.
				for (j=0; j < 256; j+=4)
				{
					// Only site codes seen among the users (bank not 0xff) get an entry; every
					// other byte stays 0xff.
					if (siteCodeArray[((i<<8)+j)>>2].bankNum != 0xff)
					{
						//"Number of Valid Words In Each Table Sector"
						numOfValidWordsInSector[1568*8+i] = 1;

						// 1568*8 equals 98<<7, so the flag above marks the i-th sector counted
						// from bank 98. The entry is the bank number, then the user count in 3
						// bytes, low byte first.
						userTableRawByte[98*32768+(i<<8)+j]=siteCodeArray[((i<<8)+j)>>2].bankNum;
						userTableRawByte[98*32768+(i<<8)+j+1]=(byte)siteCodeArray[((i<<8)+j)>>2].numOfSiteCodeUsers;
						userTableRawByte[98*32768+(i<<8)+j+2]=(byte)(siteCodeArray[((i<<8)+j)>>2].numOfSiteCodeUsers>>8);
						userTableRawByte[98*32768+(i<<8)+j+3]=(byte)(siteCodeArray[((i<<8)+j)>>2].numOfSiteCodeUsers>>16);
					}
				}
			}
			
			//Set up the numOfValidSectorsInBank and numOfWordsInSector to send the Panel
			for (i=0; i < UT_BANK_COUNT; i++)
			{
				// In user banks, sectors are counted from 0 up to the first unflagged one. Runs
				// fill a bank's sectors in order, so the flagged sectors are contiguous.
				int sectorCnt=0;
				for (j=0; j < 128; j++)
				{
					if (numOfValidWordsInSector[(i<<7)+j] == 1)
					{
						sectorCnt++;
						uint realSize=255;
						// The sector is trimmed by scanning back from byte 255 to the last byte
						// that is not 0xff. Three records end at byte 95, giving 95/2+1 = 48
						// words; a sector that is all 0xff past byte 0 gives 1 word.
						for (; realSize != 0; realSize--)
						{
							if (userTableRawByte[(i*32768)+(j*256)+realSize] != 0xff)
								break;
						}

						numOfValidWordsInSector[(i<<7)+j] = (byte)((realSize/2)+1);
					}
					else break;
				}

				// GetTheNextBankSector walks up to this count, and every packet header carries it.
				numOfValidSectorsInBank[i] = (byte)sectorCnt;
			}

			//Do Names Table
			for (i=0; i < 98; i++)
			{
				// Name-table word counts are trimmed the same way against userNameTableRawByte,
				// but no sector counts are kept for that table.
				for (j=0; j < 128; j++)
				{
					if (numOfValidWordsInSector2[(i<<7)+j] == 1)
					{
						uint realSize=255;
						for (; realSize != 0; realSize--)
							if (userNameTableRawByte[(i*32768)+(j*256)+realSize] != 0xff)
								break;
						
						numOfValidWordsInSector2[(i<<7)+j] = (byte)((realSize/2)+1);
					}
					else break;
				}
			}

			// Index banks are sized without stopping at gaps, because the site codes in use can
			// leave empty sectors between flagged ones.
			for (i=UT_BANK_COUNT; i < BANK_COUNT; i++)
			{
				int sectorCnt=0;
				for (j=0; j < 128; j++)
				{
					if (numOfValidWordsInSector[(i<<7)+j] == 1)
					{
						sectorCnt++;
						uint realSize=255;
						for (; realSize != 0; realSize--)
						{
							if (userTableRawByte[(i*32768)+(j*256)+realSize] != 0xff)
								break;
						}

						numOfValidWordsInSector[(i<<7)+j] = (byte)((realSize/2)+1);
					}
				}

				numOfValidSectorsInBank[i] = (byte)sectorCnt;
			}

			//We have banks that have a valid sector size and we need to find out what sectors inside of it have a
			//populated valid sectors value...meaning they have a value greater than 1 and start populating the sector
			for (i=UT_BANK_COUNT; i < BANK_COUNT; i++)
			{
				// Gaps below a bank's last populated sector get 1 word each and are added to the
				// count, so sectors 0 to last are contiguous for GetTheNextBankSector. With
				// sectors 0 and 5 flagged, sectors 1 to 4 are added and the count goes from 2 to
				// 6; each padding packet carries two 0xff bytes.
				if (numOfValidSectorsInBank[i]!=0)
				{
					j=0;
					int sectorCnt=0, added=0;
					for (; j < 128; j++)
					{
						if (numOfValidWordsInSector[(i<<7)+j] != 0)
						{
							sectorCnt++;
							if (sectorCnt == numOfValidSectorsInBank[i])
								break;
						}
						else
						{
							numOfValidWordsInSector[(i<<7)+j] = 1;
							added++;
						}
					}

					numOfValidSectorsInBank[i] += (byte)added;
				}
			}

			lastBankNumber2 = 0;
			lastSectorNumberOfTheLastBank2 = 0;
			// This scans down from bank 97 for the last user bank with sectors; a bank with n
			// sectors has last sector n-1.
			for (i=UT_BANK_COUNT-1; i >=0; i--)
			{
				if (numOfValidSectorsInBank[i] != 0)
				{
					lastBankNumber2=(byte)i;
					lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank[i]-1);
					break;
				}
			}

			lastBankNumber = 0;
			lastSectorNumberOfTheLastBank = 0;
			// The same scan runs over all 106 banks, so when any users are present an index bank
			// is found here.
			for (i=(BANK_COUNT-1); i >=0; i--)
			{
				if (numOfValidSectorsInBank[i] != 0)
				{
					lastBankNumber=(byte)i;
					lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[i]-1);
					break;
				}
			}
		}//End of PopulateDataArray( )
	} //End of Class
}
