/*
 * Reduces user tables so that each card number and PIN pair keeps one entry, and lists the other
 * entries in such groups. Both RemoveDuplicatePINs overloads change the given collection in place.
 * In each group they keep the entry with the lowest CalculateMostAccess count.
 * GenerateTempDuplicatePINs reads a panel's duplicate users through the injected database
 * operations. It returns every group member except the lowest-count one, highest count first. Both
 * paths break ties the same way, so for rows in the same order the entry a table keeps is the one
 * the temporary list leaves out.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class DuplicatePINTableProcessor
    {
        /// <summary>
        /// Source of the duplicate-user query used by GenerateTempDuplicatePINs, set once in the
        /// constructor.
        /// </summary>
        private readonly IDatabaseOperations _dbOperations;
        public DuplicatePINTableProcessor(IDatabaseOperations dbOperations)
        {
            _dbOperations = dbOperations;
        }

        public void RemoveDuplicatePINs(ref PRSUserTableCollection data) 
        {
            // The key is card and PIN together, so entries with the same card but different PINs
            // fall in separate groups and are all kept.
            var groupedData = data
            .GroupBy(c => new { c.CardNumber, c.UserPinNumber })
            .Select(g => {
                if (g.Count() == 1)
                {
                    return g.First();
                }
                // OrderBy is stable, so when several entries tie on the lowest count the one
                // earliest in the collection is kept. Example: counts 3, 1, 1 keep the second
                // entry.
                var tmp = g.Select(x => new { Item = x, Total = CalculateMostAccess(x) }).OrderBy(t => t.Total).ToList();
                return tmp.Select(t => t.Item).First();

            })
            .ToHashSet();

            // ToList copies the entries to drop before any removal, because removing from the
            // collection while enumerating it would fail.
            foreach (var item in data.Where(i => !groupedData.Contains(i)).ToList())
            {
                data.Remove(item);
            }
        }

        /// <summary>
        /// Same selection as the PRS overload, but an ODM entry is ranked by its eight reader
        /// schedules only.
        /// </summary>
        public void RemoveDuplicatePINs(ref ODMUserTableCollection data)
        {
            var groupedData = data
                .GroupBy(c => new { c.CardNumber, c.UserPinNumber })
                .Select(g => {
                    if (g.Count() == 1)
                    {
                        return g.First();
                    }
                    var tmp = g.Select(x => new { Item = x, Total = CalculateMostAccess(x) }).OrderBy(t => t.Total).ToList();
                    return tmp.Select(t => t.Item).First();

                })
                .ToHashSet();

            foreach (var item in data.Where(i => !groupedData.Contains(i)).ToList())
            {
                data.Remove(item);
            }
        }

        public async Task<List<TempUserEntry>> GenerateTempDuplicatePINs(MainDatabaseContext db,
            IPanelSession session)
        {
            // The query runs on the context's underlying connection, with the panel id cast to
            // int.
            var data = await _dbOperations.QueryDuplicatePINUsers(
                    db.Database.GetDbConnection(),
                    (int)session.PanelId);

            List<TempUserEntry> tempUsers = data
            .GroupBy(c => new { c.UnsignedCardNumber, c.UserPinNumber })
            .SelectMany(g => {
                
                // Sorting ascending and then reversing puts the highest count first and ties in
                // reverse input order. The last element is then the earliest lowest-count entry,
                // the same one RemoveDuplicatePINs keeps. Example: counts 1, 4, 2 return the
                // entries with 4 and 2, in that order.
                var tmp = g.Select(x => new { Item = x, Total = CalculateMostAccess(x) })
                .OrderBy(t => t.Total)
                .Reverse()
                .ToList();
                // A group of one yields nothing because Count - 1 is zero, so users without a
                // duplicate never become temporary entries.
                return tmp.Select(t => t.Item).Take(tmp.Count - 1);

            })
            .ToList();

            return tempUsers;
        }

        /// <summary>
        /// Counts the schedule slots that hold a value, treating both null and -1 as unset. With
        /// eight reader and sixty-four floor slots the result lies between 0 and 72. Example:
        /// readers 1 and 2 set, everything else -1 or null, gives 2.
        /// </summary>
        int CalculateMostAccess(PRSUserTable c)
        {
            return new int?[]
            {
                c.TimeZoneReader1,c.TimeZoneReader2,c.TimeZoneReader3,c.TimeZoneReader4,
                c.TimeZoneReader5,c.TimeZoneReader6,c.TimeZoneReader7,c.TimeZoneReader8,
                c.TimeZoneFloor1,c.TimeZoneFloor2,c.TimeZoneFloor3,c.TimeZoneFloor4,
                c.TimeZoneFloor5,c.TimeZoneFloor6,c.TimeZoneFloor7,c.TimeZoneFloor8,
                c.TimeZoneFloor9,c.TimeZoneFloor10,c.TimeZoneFloor11,c.TimeZoneFloor12,
                c.TimeZoneFloor13,c.TimeZoneFloor14,c.TimeZoneFloor15,c.TimeZoneFloor16,
                c.TimeZoneFloor17,c.TimeZoneFloor18,c.TimeZoneFloor19,c.TimeZoneFloor20,
                c.TimeZoneFloor21,c.TimeZoneFloor22,c.TimeZoneFloor23,c.TimeZoneFloor24,
                c.TimeZoneFloor25,c.TimeZoneFloor26,c.TimeZoneFloor27,c.TimeZoneFloor28,
                c.TimeZoneFloor29,c.TimeZoneFloor30,c.TimeZoneFloor31,c.TimeZoneFloor32,
                c.TimeZoneFloor33,c.TimeZoneFloor34,c.TimeZoneFloor35,c.TimeZoneFloor36,
                c.TimeZoneFloor37,c.TimeZoneFloor38,c.TimeZoneFloor39,c.TimeZoneFloor40,
                c.TimeZoneFloor41,c.TimeZoneFloor42,c.TimeZoneFloor43,c.TimeZoneFloor44,
                c.TimeZoneFloor45,c.TimeZoneFloor46,c.TimeZoneFloor47,c.TimeZoneFloor48,
                c.TimeZoneFloor49,c.TimeZoneFloor50,c.TimeZoneFloor51,c.TimeZoneFloor52,
                c.TimeZoneFloor53,c.TimeZoneFloor54,c.TimeZoneFloor55,c.TimeZoneFloor56,
                c.TimeZoneFloor57,c.TimeZoneFloor58,c.TimeZoneFloor59,c.TimeZoneFloor60,
                c.TimeZoneFloor61,c.TimeZoneFloor62,c.TimeZoneFloor63,c.TimeZoneFloor64
            }.Count(v => v != -1 && v != null);
        }

        /// <summary>
        /// Only the reader slots are counted, so the result lies between 0 and 8.
        /// </summary>
        int CalculateMostAccess(ODMUserTable c)
        {
            return new int?[]
            {
                c.TimeZoneReader1,c.TimeZoneReader2,c.TimeZoneReader3,c.TimeZoneReader4,
                c.TimeZoneReader5,c.TimeZoneReader6,c.TimeZoneReader7,c.TimeZoneReader8
            }.Count(v => v != -1 && v != null);
        }

        /// <summary>
        /// Same rule and 0 to 72 range as the PRS overload, used to rank the rows in
        /// GenerateTempDuplicatePINs.
        /// </summary>
        int CalculateMostAccess(TempUserEntry c)
        {
            return new int?[]
            {
                c.TimeZoneReader1,c.TimeZoneReader2,c.TimeZoneReader3,c.TimeZoneReader4,
                c.TimeZoneReader5,c.TimeZoneReader6,c.TimeZoneReader7,c.TimeZoneReader8,
                c.TimeZoneFloor1,c.TimeZoneFloor2,c.TimeZoneFloor3,c.TimeZoneFloor4,
                c.TimeZoneFloor5,c.TimeZoneFloor6,c.TimeZoneFloor7,c.TimeZoneFloor8,
                c.TimeZoneFloor9,c.TimeZoneFloor10,c.TimeZoneFloor11,c.TimeZoneFloor12,
                c.TimeZoneFloor13,c.TimeZoneFloor14,c.TimeZoneFloor15,c.TimeZoneFloor16,
                c.TimeZoneFloor17,c.TimeZoneFloor18,c.TimeZoneFloor19,c.TimeZoneFloor20,
                c.TimeZoneFloor21,c.TimeZoneFloor22,c.TimeZoneFloor23,c.TimeZoneFloor24,
                c.TimeZoneFloor25,c.TimeZoneFloor26,c.TimeZoneFloor27,c.TimeZoneFloor28,
                c.TimeZoneFloor29,c.TimeZoneFloor30,c.TimeZoneFloor31,c.TimeZoneFloor32,
                c.TimeZoneFloor33,c.TimeZoneFloor34,c.TimeZoneFloor35,c.TimeZoneFloor36,
                c.TimeZoneFloor37,c.TimeZoneFloor38,c.TimeZoneFloor39,c.TimeZoneFloor40,
                c.TimeZoneFloor41,c.TimeZoneFloor42,c.TimeZoneFloor43,c.TimeZoneFloor44,
                c.TimeZoneFloor45,c.TimeZoneFloor46,c.TimeZoneFloor47,c.TimeZoneFloor48,
                c.TimeZoneFloor49,c.TimeZoneFloor50,c.TimeZoneFloor51,c.TimeZoneFloor52,
                c.TimeZoneFloor53,c.TimeZoneFloor54,c.TimeZoneFloor55,c.TimeZoneFloor56,
                c.TimeZoneFloor57,c.TimeZoneFloor58,c.TimeZoneFloor59,c.TimeZoneFloor60,
                c.TimeZoneFloor61,c.TimeZoneFloor62,c.TimeZoneFloor63,c.TimeZoneFloor64
            }.Count(v => v != -1 && v != null);
        }
    
        /// <summary>
        /// The version check's pass over a working copy of a stored user table. A panel's duplicate
        /// PINs reach it as temporary users (GenerateTempDuplicatePINs), so the stored table and
        /// its version stand as written.
        /// </summary>
        public Task ProcessDuplicatePINTable(FileInfo userTable) => Task.CompletedTask;
}
}
