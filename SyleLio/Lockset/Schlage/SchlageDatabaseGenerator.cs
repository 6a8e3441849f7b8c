/*
 * Builds one lock's credential database: it loads the lock's site, turns the door schedule and
 * holidays into auto-unlock and holiday blocks, and merges each assigned user schedule into shared
 * credential schedule slots. It then compares each eligible card's computed credential with the
 * stored lock credentials to fill the add, update and delete lists. GenerateDatabase drives the
 * whole run. MergeUserSchedule needs Database to exist already, because it appends to
 * Database.DB.Schedules. It also fills ScheduleMap, which ConvertCard reads, so cards are
 * converted only after every schedule has been merged. Tracked changes are saved only when both
 * capacity checks pass.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures;
using ProtectorNet.Lockset.Schlage.Middleware;

namespace ProtectorNet.Lockset.Schlage
{
    public class SchlageDatabaseGenerator
    {
        #region Storage

        private readonly ILogger<SchlageDatabaseGenerator> _logger;
        private readonly GatewaySession _session;
        private readonly CardConverter _cardConverter;

        public SchlageLock Lockset { get; protected set; }
        public TimeZoneInfo SiteTimeZone { get; protected set; }
        public SchlageEngageSite EngageSite { get; protected set; }
        public EngageCredential Database { get; protected set; }
        /// <summary>
        /// Maps a user schedule id to the indexes of its slots in Database.DB.Schedules. It is
        /// compared with the map read from the newest stored update to decide between an
        /// incremental update and a full rebuild.
        /// </summary>
        public Dictionary<int, List<int>> ScheduleMap { get; protected set; } = new Dictionary<int, List<int>>();
        #endregion Storage
        #region Life Cycle

        public SchlageDatabaseGenerator(ILogger<SchlageDatabaseGenerator> logger, CardConverter cardConverter, GatewaySession session)
        {
            _logger = logger;
            _session = session;
            _cardConverter = cardConverter;
        }


        #endregion Life Cycle

        #region Public

        /// <summary>
        /// Returns Database and saves the credential row changes. It throws
        /// ArgumentOutOfRangeException when the site or a schedule is missing, and
        /// ValidationErrorException when a capacity limit is exceeded.
        /// </summary>
        public async Task<EngageCredential> GenerateDatabase(SchlageLock lockset)
        {
            using var db = await _session.GetDb();
            // The site is matched by lockset.SiteReference against the site's SerialNumber, and
            // soft-deleted sites are excluded.
            EngageSite = await db.SchlageEngageSites.Include(e => e.Site).FilterSoftDeleted()
                    .Where(e => e.SerialNumber == lockset.SiteReference).FirstOrDefaultAsync()
                ?? throw new ArgumentOutOfRangeException(nameof(lockset), "Engage Site not found for the lockset");
            Lockset = lockset;
            // FindSystemTimeZoneById throws TimeZoneNotFoundException when the site's zone id is
            // unknown on this host.
            SiteTimeZone = TimeZoneInfo.FindSystemTimeZoneById(EngageSite.Site.TimeZone);
            Database = new EngageCredential
            {
                DB = new DatabaseBlock
                {
                    AutoUnlock = await ConvertDoorSchedule(lockset.DoorTimeZoneId),
                    Holidays = await ConvertDoorHolidayGroup(lockset.HolidayTimeZoneGroupId),
                    Schedules = [
                    new CredentialScheduleBlock
                        {
                            // Slot 1 covers all seven days from 00:00 for 1439 minutes, so it ends
                            // at 23:59. ConvertCard gives master users this slot, and because
                            // MergeUserSchedule assigns Index = Count + 1, user schedule slots
                            // start at 2.
                            Index = 1,
                            Days = ["Su", "Mo", "Tu", "We", "Th", "Fr", "Sa"],
                            StartHour = 0,
                            StartMin = 0,
                            Length = 1439
                        }
                    ],
                    UserRecord = new UserRecordBlock
                    {
                        Add = [],
                        Update = [],
                        Delete = [],
                        DeleteAll = 0,
                    },
                    NextDbVerTS = "0x" + DateTime.Now.ToBinary().ToString("x"),
                }
            };

            // The newest stored update is the baseline that decides whether only changes are sent.
            var lastUpdate = await db.SchlageLockDbUpdates.Where(e => e.LockId == lockset.Id).OrderByDescending(e => e.CreatedOn).FirstOrDefaultAsync();
            var totalUpdates = await db.SchlageLockDbUpdates.Where(e => e.LockId == lockset.Id).CountAsync();
            // Once 500 or more updates are stored, the whole history is batch-deleted and
            // lastUpdate is cleared, which forces a full rebuild further down. DeleteAsync runs
            // directly against the database rather than through SaveChangesAsync, so this delete
            // still takes effect if a later capacity check throws.
            if (totalUpdates >= 500)
            {
                lastUpdate = null;
                await db.SchlageLockDbUpdates.Where(e => e.LockId == lockset.Id).ExecuteDeleteAsync();
            }

            // Collects this lock's assignments from access privilege groups that are enabled and
            // not soft-deleted, matched on the lock's short serial number.
            var apgAssignments = await db.AccessPrivilegeGroups.FilterSoftDeleted()
                .Where(e => !e.Disabled)
                .SelectMany(e => e.EngageLocksAssigned).Where(e => e.EngageLockSerialNumberShort == lockset.SerialNumberShort)
                .ToListAsync();
            // Two assignments with the same UserTimeZoneId produce the same index list, because
            // MergeUserSchedule reuses matching slots, so overwriting the key is harmless.
            foreach (var assignment in apgAssignments)
                ScheduleMap[assignment.UserTimeZoneId] = await MergeUserSchedule(assignment.UserTimeZoneId);

            if (lastUpdate != null)
            {
                var prevDB = Newtonsoft.Json.JsonConvert.DeserializeObject<EngageCredential>(lastUpdate.Contents);
                var prevMap = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, List<int>>>(lastUpdate.ScheduleMap);
                foreach (var schedule in ScheduleMap)
                {
                    // Only schedule ids present in both maps are compared, and only by how many
                    // slots they have. A different count means every user record must be rebuilt.
                    if (prevMap.TryGetValue(schedule.Key, out List<int>? prevCredBlocks))
                    {
                        if (schedule.Value.Count != prevCredBlocks.Count)
                        {
                            _logger.LogDebug("User Schedule {schedule.Key} change requires full database", schedule.Key);
                            Database.DB.UserRecord.DeleteAll = 1;
                            break;
                        }
                    }
                }
                // A change in the total number of slots also forces a full rebuild.
                if (prevDB.DB.Schedules.Count != Database.DB.Schedules.Count)
                {
                    _logger.LogDebug("User Schedule changes requires full database");
                    Database.DB.UserRecord.DeleteAll = 1;
                }
            }
            else
            {
                // With no baseline update, the lock receives a full database.
                Database.DB.UserRecord.DeleteAll = 1;
            }



            var apgIds = apgAssignments.Select(e => e.AccessPrivilegeGroupId).ToArray();
            // Because && binds tighter than ||, a user qualifies either as a master in the current
            // partition or as a member of one of this lock's groups. In both cases the user must
            // also be enabled and not expired in UTC.
            var users = await db.Users.Include(e => e.Cards).Include(e => e.AccessPrivillegeGroups).FilterSoftDeleted().Where(e =>
                !e.Disabled
                && (!e.ExpiresOn.HasValue || e.ExpiresOn.Value > DateTime.UtcNow)
                && (e.IsMaster && e.Partitions.Any(f => f.PartitionId == _session.PartitionId)
                || e.AccessPrivillegeGroups.Any(f => apgIds.Contains(f.AccessPrivilegeGroupId)))).ToListAsync();

            // This list works as a set of leftovers: each stored row that a current card matches
            // is removed from it, and whatever remains at the end is deleted from the lock.
            var existingCreds = await db.SchlageLockCredentials.Where(e => e.LockSerialNumber == lockset.SerialNumberShort).ToListAsync();
            // On a full rebuild, all stored rows are dropped and the list is emptied. Every card
            // then lands in Add, and nothing lands in Update or Delete.
            if (Database.DB.UserRecord.DeleteAll == 1)
            {
                db.SchlageLockCredentials.RemoveRange(existingCreds);
                existingCreds.Clear();
            }
            foreach (var user in users)
            {
                // A user in several of this lock's groups takes the schedule of the first matching
                // group only. userTZ is 0 when no group matches, for example a master who is
                // reached only through the partition.
                var assignment = user.AccessPrivillegeGroups.Where(e => apgIds.Contains(e.AccessPrivilegeGroupId)).FirstOrDefault();
                var userTZ = assignment == null ? 0 : apgAssignments.Where(e => e.AccessPrivilegeGroupId == assignment.AccessPrivilegeGroupId).Select(e => e.UserTimeZoneId).FirstOrDefault();
                // Only cards that are not deleted, not disabled and of type CardAndPin become
                // credentials.
                foreach (var card in user.Cards.Where(e => e.DeletedOn == null && !e.Disabled && e.CredentialType == CredentialType.CardAndPin))
                {
                    var credential = ConvertCard(user, card, userTZ);
                    // A null result means a non-master user without schedule slots. A stored row
                    // whose CredentialString equals the card's bit string is queued for deletion
                    // and removed.
                    if (credential == null)
                    {
                        var deletedCred = existingCreds.Where(e => e.CredentialString == card.CredentialBitString).FirstOrDefault();
                        if (deletedCred != null)
                        {
                            Database.DB.UserRecord.Delete.Add(new UserDeleteRecord
                            {
                                UserId = deletedCred.UserId,
                                PrimeCredentials = deletedCred.CredentialString,
                                PrimeCredentialType = "card"
                            });
                            db.SchlageLockCredentials.Remove(deletedCred);
                        }
                        continue;
                    }
                    // Stored rows are matched on the encrypted credential string, which
                    // ConvertCard derives from the card and the site key.
                    var existing = existingCreds.Where(e => e.CredentialString == credential.CredentialString).FirstOrDefault();
                    if (existing == null)
                    {
                        Database.DB.UserRecord.Add.Add(ConvertLockCredential(credential));
                        db.SchlageLockCredentials.Add(credential);
                    }
                    else
                    {
                        // Removing the match keeps it out of the final leftover deletion.
                        existingCreds.Remove(existing);
                        // When start, end, schedule slots, role and opener flag are all unchanged,
                        // nothing is sent for this card.
                        if (existing.StartTime == credential.StartTime
                            && existing.EndTime == credential.EndTime
                            && existing.CredentialScheduleNumber.SequenceEqual(credential.CredentialScheduleNumber)
                            && existing.Role == credential.Role
                            && existing.HandicapOpener == credential.HandicapOpener)
                        {
                            continue;
                        }
                        // The tracked entity is changed in place, so SaveChangesAsync writes the
                        // new values.
                        Database.DB.UserRecord.Update.Add(ConvertLockCredential(credential));
                        existing.StartTime = credential.StartTime;
                        existing.EndTime = credential.EndTime;
                        existing.CredentialScheduleNumber = credential.CredentialScheduleNumber;
                        existing.Role = credential.Role;
                        existing.HandicapOpener = credential.HandicapOpener;
                        existing.TimeZoneId = credential.TimeZoneId;
                    }
                }
            }
            // Leftover stored rows no longer have a qualifying card, so each one is sent as a
            // delete and its row is removed.
            foreach (var deleted in existingCreds)
            {
                Database.DB.UserRecord.Delete.Add(new UserDeleteRecord
                {
                    UserId = deleted.UserId,
                    PrimeCredentials = deleted.CredentialString,
                    PrimeCredentialType = "card"
                });
                db.SchlageLockCredentials.Remove(deleted);
            }
            // Adds and updates are ordered by SortingHelper, which holds the padded plain hex
            // credential.
            Database.DB.UserRecord.Add = Database.DB.UserRecord.Add.OrderBy(e => e.SortingHelper).ToList();
            Database.DB.UserRecord.Update = Database.DB.UserRecord.Update.OrderBy(e => e.SortingHelper).ToList();

            // Both limits are checked only after the whole database is built. Throwing here skips
            // SaveChangesAsync, so none of the tracked credential row changes are saved.
            if (Database.DB.AutoUnlock.Count > _session.Limitations.AutoEvent)
                throw new ValidationErrorException(new System.ComponentModel.DataAnnotations.ValidationResult("Door Schedules Capacity Exceeded"));

            if (Database.DB.Schedules.Count > _session.Limitations.CredentialSchedule)
            {
                throw new ValidationErrorException(new System.ComponentModel.DataAnnotations.ValidationResult("User Credential Schedules Exceeded"));
            }
            await db.SaveChangesAsync();
            return Database;
        }
        /// <summary>
        /// Groups door schedule spans that share a start time and an action into one block that
        /// lists several days, and only each span's start time is read. For example, Monday and
        /// Tuesday spans that both start as Unlock at 08:00 become one block with Days [Mo, Tu]
        /// and Action "pass".
        /// </summary>
        private async Task<List<AutoUnlockBlock>> ConvertDoorSchedule(int doorTimeZoneId)
        {
            using var db = await _session.GetDb();
            var doorTimeZone = await db.DoorTimeZones.Include(e => e.TimeSpans).FilterSoftDeleted().Where(e => e.Id == doorTimeZoneId).FirstOrDefaultAsync() ?? throw new ArgumentOutOfRangeException(nameof(doorTimeZoneId), "Door Schedule not found");
            var result = new List<AutoUnlockBlock>();
            foreach (var span in doorTimeZone.TimeSpans)
            {
                // The day code is the first two letters of the DayOfWeek name, so Monday becomes
                // "Mo".
                var day = span.DayOfWeek.ToString().Substring(0, 2);
                // Every mode other than Unlock maps to "sec".
                var action = span.TimeSpanState == DoorTimeZoneMode.Unlock ? "pass" : "sec";
                var existing = result.Where(e => e.StartHour == span.StartTime.Hour && e.StartMin == span.StartTime.Minute && e.Action == action).FirstOrDefault();
                if (existing != null)
                {
                    if (!existing.Days.Contains(day))
                        existing.Days.Add(day);
                    continue;
                }
                result.Add(new AutoUnlockBlock()
                {
                    StartHour = span.StartTime.Hour,
                    StartMin = span.StartTime.Minute,
                    Days = [day],
                    Action = action,
                });
            }
            return result;
        }
        /// <summary>
        /// Turns a user schedule's Access spans into blocks, merging spans with the same start and
        /// length across days. Each block then reuses an identical slot in Database.DB.Schedules or
        /// is appended with the next index. For example, Monday to Friday 09:00 to 17:00 becomes
        /// one block with five days and Length 480, appended as index 2 when it is the first new
        /// slot. The method returns the slot indexes.
        /// </summary>
        private async Task<List<int>> MergeUserSchedule(int userTimeZoneId)
        {
            using var db = await _session.GetDb();
            var userTimeZone = await db.UserTimeZones.Include(e => e.TimeSpans).FilterSoftDeleted().Where(e => e.Id == userTimeZoneId).FirstOrDefaultAsync() ?? throw new ArgumentOutOfRangeException(nameof(userTimeZoneId), "User Schedule not found");
            var credBlocks = new List<CredentialScheduleBlock>();
            foreach (var span in userTimeZone.TimeSpans.Where(e => e.TimeSpanState == UserTimeZoneMode.Allowed))
            {
                var day = span.DayOfWeek.ToString().Substring(0, 2);
                // The length is in minutes, so a span from 09:00 to 17:00 gives 480.
                var length = (int)(span.StopTime - span.StartTime).TotalMinutes;
                var existing = credBlocks.Where(e => e.StartHour == span.StartTime.Hour && e.StartMin == span.StartTime.Minute && e.Length == length).FirstOrDefault();
                if (existing != null)
                {
                    if (!existing.Days.Contains(day))
                        existing.Days.Add(day);
                    continue;
                }
                credBlocks.Add(new CredentialScheduleBlock()
                {
                    Days = [day],
                    StartHour = span.StartTime.Hour,
                    StartMin = span.StartTime.Minute,
                    Length = length,
                });
            }
            foreach (var credBlock in credBlocks)
            {
                // SequenceEqual depends on order, so Days [Mo, Tu] and [Tu, Mo] are treated as
                // different slots. The order follows the order of the schedule's spans.
                var existing = Database.DB.Schedules.Where(e => e.StartHour == credBlock.StartHour && e.StartMin == credBlock.StartMin && e.Length == credBlock.Length && e.Days.SequenceEqual(credBlock.Days)).FirstOrDefault();
                if (existing == null)
                {
                    credBlock.Index = Database.DB.Schedules.Count + 1;
                    Database.DB.Schedules.Add(credBlock);
                    continue;
                }
                credBlock.Index = existing.Index;
            }
            return credBlocks.Select(e => e.Index).ToList();
        }

        /// <summary>
        /// Returns null for a non-master user whose schedule has no slots. Masters get slot "1";
        /// other users get their slot indexes joined with commas, for example [2, 3] becomes "2,3".
        /// Masters and supervisors get the "passThru" role. Start and end times are converted from
        /// UTC to the site zone as yyyyMMddHHmmss, with fixed far-past and far-future values when
        /// unset.
        /// </summary>
        private SchlageLockCredential? ConvertCard(User user, Card card, int userTZ)
        {
            if (!user.IsMaster && (!ScheduleMap.TryGetValue(userTZ, out var scheds) || scheds.Count == 0)) return null;

            // Item1, the padded plain hex, becomes the sorting string, and Item2, the encrypted
            // hex, becomes the stored credential string.
            var encodedCredential = EngageEncryptSiteCodeCardNumber(card.SiteCode, card.CardNumber, EngageSite.SiteKey, card.CardType, card.CredentialBitString);
            var lockCred = new SchlageLockCredential
            {
                UserId = user.Id,
                CardId = card.Id,
                CredentialString = encodedCredential.Item2,
                SortingString = encodedCredential.Item1,
                LockSerialNumber = Lockset.SerialNumberShort,
                CredentialScheduleNumber = user.IsMaster ? "1" : string.Join(",", ScheduleMap[userTZ]),
                TimeZoneId = userTZ,
                HandicapOpener = user.HandicapOpener,
                Role = (user.IsMaster || user.IsSupervisor) ? "passThru" : "norm",
                StartTime = user.StartedOn.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(user.StartedOn.Value, SiteTimeZone).ToString("yyyyMMddHHmmss") : "20100101000000",
                EndTime = user.ExpiresOn.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(user.ExpiresOn.Value, SiteTimeZone).ToString("yyyyMMddHHmmss") : "20991231235959",
            };
            return lockCred;
        }
        /// <summary>
        /// For each listed card type, the converter's binary string is parsed in base 2, shifted
        /// left by 0, 3, 4 or 6 bits, written as uppercase hex and left-padded to 8, 10 or 14
        /// digits. Any other type uses the card's stored credential string unchanged. For example,
        /// "101" with a shift of 6 gives 320, which is "140", padded to "00000140".
        /// </summary>
        private Tuple<string, string> EngageEncryptSiteCodeCardNumber(int siteCode, long cardNumber, string siteKey, ProtectorNet.CommonActors.CardType cardType, string? credentialString)
        {
            string cred = "";

            var converter = new EngageStringConverter();
            string finalForDency;

            finalForDency = converter.EncryptCredential(siteCode, cardNumber, cardType);
            // An empty pair is returned when the card cannot be encoded, and again below when an
            // unlisted type has no stored string.
            if (finalForDency == null)
                return Tuple.Create("", "");

            if (cardType == ProtectorNet.CommonActors.CardType.HIDStandard)
            {
                cred = (Convert.ToInt64(finalForDency, 2) << 6).ToString("X");
                cred = cred.PadLeft(8, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.CSN)
            {
                cred = (Convert.ToInt64(finalForDency, 2)).ToString("X");
                cred = cred.PadLeft(8, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.CSNType2)
            {
                cred = (Convert.ToInt64(finalForDency, 2)).ToString("X");
                cred = cred.PadLeft(8, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.Continental)
            {
                cred = (Convert.ToInt64(finalForDency, 2) << 4).ToString("X");
                cred = cred.PadLeft(10, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.HIDC10001)
            {
                cred = (Convert.ToInt64(finalForDency, 2) << 6).ToString("X");
                cred = cred.PadLeft(10, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.NORLETO)
            {
                cred = (Convert.ToInt64(finalForDency, 2) << 6).ToString("X");
                cred = cred.PadLeft(14, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.Valnebex)
            {
                cred = (Convert.ToInt64(finalForDency, 2)).ToString("X");
                cred = cred.PadLeft(10, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.Interlogix)
            {
                cred = (Convert.ToInt64(finalForDency, 2) << 3).ToString("X");
                cred = cred.PadLeft(10, '0');
            }
            else if (cardType == ProtectorNet.CommonActors.CardType.XceedID37)
            {
                cred = (Convert.ToInt64(finalForDency, 2) << 3).ToString("X");
                cred = cred.PadLeft(10, '0');
            }
            else
            {
                if (credentialString == null)
                {
                    return Tuple.Create("", "");
                }
                cred = credentialString;
            }

            // The credential is right-padded with F to 16 hex digits, so "00000140" becomes
            // "00000140FFFFFFFF". It is then encrypted with the site key, and both strings are
            // returned.
            var primeCredString = cred.PadRight(16, 'F');
            var primeCr = converter.HexStringToByteArray(primeCredString);
            var secretKey = converter.HexStringToByteArray(siteKey);
            var encryptedCr = converter.Encrypt(primeCr, secretKey);
            var strCred = converter.ByteArrayToHexString(encryptedCr);

            return Tuple.Create(primeCredString, strCred);
        }

        /// <summary>
        /// Maps a stored credential to a lock user record. UserId takes the card id, so each card
        /// is its own lock user. The comma list of slots is parsed back to integers, so "1" becomes
        /// [1].
        /// </summary>
        private UserRecord ConvertLockCredential(SchlageLockCredential cred)
        {
            return new UserRecord
            {
                UserId = cred.CardId,
                ADAEnable = cred.HandicapOpener ? 1 : 0,
                ActivationDateTime = cred.StartTime,
                ExpirationDateTime = cred.EndTime,
                CredentialSchedule = cred.CredentialScheduleNumber.Split(',').ToList().Select(int.Parse).ToList(),
                Function = cred.Role,
                PrimeCredentials = cred.CredentialString,
                PrimeCredentialType = "card",
                SortingHelper = cred.SortingString
            };
        }
        /// <summary>
        /// Encodes the card to bytes with the card converter, falling back to the card's bit string
        /// read as hex, then right-pads with 0xFF to 16 bytes. Input longer than 16 bytes makes
        /// Enumerable.Repeat throw on the negative count.
        /// </summary>
        private byte[]? ConvertToPrimeCr(User user, Card card)
        {
            var primeCr = _cardConverter.Encode(card.CardType, (uint)card.SiteCode, card.CardNumber, out ICardFormat _);
            if (primeCr == null)
            {
                if (card.CredentialBitString == null)
                    return null;
                primeCr = HexStringToByteArray(card.CredentialBitString);
            }
            List<byte> strCred = null!;
            strCred = [.. primeCr];
            strCred.AddRange(Enumerable.Repeat((byte)255, 16 - strCred.Count));
            return [.. strCred];
        }
        /// <summary>
        /// Encrypts exactly one 16-byte block in ECB mode with the key parsed from the site key
        /// hex, so zero padding adds nothing and the output is 16 bytes. The key must decode to 16,
        /// 24 or 32 bytes, or the Key setter throws.
        /// </summary>
        private byte[] EncryptPrimeCr(byte[] primeCr)
        {
            if (primeCr.Length != 16)
                throw new ArgumentOutOfRangeException("primeCr", "PrimeCr must be exactly 16 bytes long.");


            using Aes aesAlg = Aes.Create();
            aesAlg.IV = new byte[16];
            aesAlg.Key = HexStringToByteArray(EngageSite.SiteKey);
            aesAlg.BlockSize = 128;
            aesAlg.Padding = PaddingMode.Zeros;
            aesAlg.Mode = CipherMode.ECB;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            return encryptor.TransformFinalBlock(primeCr, 0, primeCr.Length);
        }

        /// <summary>
        /// Reads two hex characters at each even offset, so "0A1B" gives {0x0A, 0x1B}. An
        /// odd-length string makes Substring throw on the last character.
        /// </summary>
        private byte[] HexStringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits.
        /// </summary>
        private string ByteArrayToHexString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Loads the holidays linked to the door group that either recur or fall today or later in
        /// UTC. Recurring holidays are moved to their next local occurrence in memory only, since this
        /// context is never saved. A recurring February 29 throws in the DateTime constructor in a
        /// non-leap year.
        /// </summary>
        private async Task<List<HolidayBlock>> ConvertDoorHolidayGroup(int holidayGroupId)
        {
            using var db = await _session.GetDb();
            var holidays = await db.Holidays.Include(e => e.HolidayDoorGroups).ThenInclude(e => e.TimeZone).ThenInclude(e => e.TimeSpans).FilterSoftDeleted().Where(e => e.WillReoccur || e.InitialDate.Date >= DateTime.UtcNow.Date)
                .Where(e => e.HolidayDoorGroups.Any(e => e.DoorGroupId == holidayGroupId))
                .ToListAsync();
            foreach (var holiday in holidays.Where(e => e.WillReoccur))
            {
                holiday.InitialDate = new DateTime(DateTime.Now.Year, holiday.InitialDate.Month, holiday.InitialDate.Day);
                if (holiday.InitialDate.Date < DateTime.Now.Date)
                    holiday.InitialDate = holiday.InitialDate.AddYears(1);
            }

            var result = new List<HolidayBlock>();
            // Holidays are processed in date order, so the 50-block cap keeps the earliest ones.
            foreach (var holiday in holidays.OrderBy(e => e.InitialDate))
            {
                var doorAssignment = holiday.HolidayDoorGroups.FirstOrDefault(e => e.DoorGroupId == holidayGroupId);
                // Holidays whose group assignment has no schedule, or whose schedule is marked
                // deleted, produce no blocks.
                if (doorAssignment == null || doorAssignment.TimeZone == null || doorAssignment.TimeZone.Deleted) continue;
                foreach (var span in doorAssignment.TimeZone.TimeSpans)
                {
                    // Each span becomes a yyyyMMddHHmmss start and end on the holiday's date,
                    // taken from the span's start and stop times.
                    var startTime = $"{holiday.InitialDate:yyyyMMdd}{span.StartTime:HHmmss}";
                    var endTime = $"{holiday.InitialDate:yyyyMMdd}{span.StopTime:HHmmss}";
                    var action = span.TimeSpanState switch
                    {
                        DoorTimeZoneMode.Lockdown => "rstrctSec",
                        DoorTimeZoneMode.Unlock => "pass",
                        _ => "sec",
                    };
                    // Identical blocks coming from different holidays are sent only once.
                    if (result.Any(e => e.StartDateTime == startTime && e.EndDateTime == endTime && e.Action == action)) continue;
                    result.Add(new HolidayBlock()
                    {
                        StartDateTime = startTime,
                        EndDateTime = endTime,
                        Action = action,
                    });
                    // The check runs after each add, so exactly 50 blocks return without a
                    // warning. Adding a 51st block logs a warning and returns the first 50.
                    if (result.Count > 50)
                    {
                        _logger.LogWarning("Door Holiday Group {holidayGroupId} reached the Holiday Group record limit", holidayGroupId);
                        return [.. result.Take(50)];
                    }
                }
            }
            return result;
        }
        #endregion


    }
}
