/*
 * Creates an access privilege group from a request body. The handler first checks that the action
 * is available. It then validates in a fixed order and returns the first failure: each of the four
 * time zones and the holiday group must exist, each must match the session's partition, the
 * requested conflict exclusions are checked, and the offline and real-time settings are checked
 * against the license type. Next it stages reader, floor and user link rows tied to the new group
 * and saves them. A second save then records each conflict exclusion against the new group's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using LinqKit;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Exceptions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebAPI.Common.WebService;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.CommonValidators.Exceptions;
using ProtectorNet.WebAPI.Common.WebService.Validation;
using ProtectorNet.Nce_Expressions;
using ProtectorNet.STID.Server.Gen2;
using ProtectorNet.Database.SQL.Filter;
using ProtectorNet.Auth.Privilege;
using ProtectorNet.AdminActivity;
using ProtectorNet.Db.Classes;
using ProtectorNet.Nce;
using ProtectorNet.Database.SQL;
using ProtectorNet.Licensing.Abstract;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        ///  Adds an access privilege group to the the system's database.
        ///  <para> Each access privilege group record must have a unique name. </para>
        /// </summary>
        /// <param name="request">
        /// An "AccessPrivilegeGroup" object containing the properties of the access privilege group 
        /// to be added. 
        /// </param>
        /// <returns>
        /// Returns an http status indicating success or failure. 
        /// In case of failure, it also return the corresponding error codes according to the input. </returns>
        [HttpPost("addAccessPrivilegeGroup")]
        public async Task<ActionResult<AddAccessPrivilegeGroupResponse>> AddAccessPrivilegeGroup([FromBody] AddAccessPrivilegeGroup request)
        {
            #region Action Restrictions / Custom conditions if any.

            // Check if feature is available.
            ActionResult result = IsActionAvailable();

            // A non-null result means the action cannot run, and that result is returned as the
            // response.
            if (result != null)
                return result as ActionResult<AddAccessPrivilegeGroupResponse>;

            #endregion

            // ss.Partition and ss.PartitionId scope every lookup and the new group below.
            MainDatabaseContext DbContext = await MainDatabaseContext.Get();
            HCCustomSession ss = await HCCustomSession.Get();
            HolidayUserGroup dbHolidayUserGroup = null;
            List<int> nonexistentIds = null;
            // In each check below, a non-null action result from ToAR is the error to return.
            result = (await UserTimeZoneDbUtils.UserTimeZoneExistsInDbAsync(request.TimeZone1, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, List<UserTimeZone>>(this, (tz1) =>
            {
                nonexistentIds = nonexistentIds?.Append(request.TimeZone1).ToList() ?? new List<int> { request.TimeZone1 };
            });

            // Each check returns at once, so only the first missing reference is reported. For
            // example, if TimeZone2 and HUG are both missing, only the TimeZone2 error comes back.
            if (result != null)
                return result as ActionResult<AddAccessPrivilegeGroupResponse>;
                        
            result = (await UserTimeZoneDbUtils.UserTimeZoneExistsInDbAsync(request.TimeZone2, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, List<UserTimeZone>>(this, (tmz2) =>
            {
                nonexistentIds = nonexistentIds?.Append(request.TimeZone2).ToList() ?? new List<int> { request.TimeZone2 };
            });

            if (result != null)
                return result as ActionResult<AddAccessPrivilegeGroupResponse>;

            result = (await UserTimeZoneDbUtils.UserTimeZoneExistsInDbAsync(request.TimeZone3, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, List<UserTimeZone>>(this, (tmz3) =>
            {
                nonexistentIds = nonexistentIds?.Append(request.TimeZone3).ToList() ?? new List<int> { request.TimeZone3 };
            });

            if (result != null)
                return result as ActionResult<AddAccessPrivilegeGroupResponse>;

            result = (await UserTimeZoneDbUtils.UserTimeZoneExistsInDbAsync(request.TimeZone4, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, List<UserTimeZone>>(this, (tmz4) =>
            {
                nonexistentIds = nonexistentIds?.Append(request.TimeZone4).ToList() ?? new List<int> { request.TimeZone4 };
            });

            if (result != null)
                return result as ActionResult<AddAccessPrivilegeGroupResponse>;

            // The holiday group lookup is keyed by PartitionId, while the time zone lookups pass
            // the Partition object.
            result = (await HolidayUserGroupDbUtils.HolidayUserGroupExistsInDb(request.HUG, ss.PartitionId, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, HolidayUserGroup>(this, (hug) =>
            {
                nonexistentIds = nonexistentIds?.Append(request.HUG).ToList() ?? new List<int> { request.HUG };
            });

            if (result != null)
                return result as ActionResult<AddAccessPrivilegeGroupResponse>;

            // Partition checks run only after all five existence checks have passed. Each callback
            // assigns the session's partition to a time zone or holiday group that has none.
            ActionResult missingPartitions = (await UserTimeZoneDbUtils.IsUserTimeZonePartitionMatchAsync(request.TimeZone1, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, UserTimeZone>(this, (tz1) =>
            {
                if (tz1.Partition == null)
                    tz1.Partition = ss.Partition;
            });

            if (missingPartitions != null)
                return missingPartitions as ActionResult<AddAccessPrivilegeGroupResponse>;

            missingPartitions = (await UserTimeZoneDbUtils.IsUserTimeZonePartitionMatchAsync(request.TimeZone2, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, UserTimeZone>(this, (tz2) =>
            {
                if (tz2.Partition == null)
                    tz2.Partition = ss.Partition;
            });

            if (missingPartitions != null)
                return missingPartitions as ActionResult<AddAccessPrivilegeGroupResponse>;

            missingPartitions = (await UserTimeZoneDbUtils.IsUserTimeZonePartitionMatchAsync(request.TimeZone3, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, UserTimeZone>(this, (tz3) =>
            {
                if (tz3.Partition == null)
                    tz3.Partition = ss.Partition;
            });

            if (missingPartitions != null)
                return missingPartitions as ActionResult<AddAccessPrivilegeGroupResponse>;

            missingPartitions = (await UserTimeZoneDbUtils.IsUserTimeZonePartitionMatchAsync(request.TimeZone4, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, UserTimeZone>(this, (tz4) =>
            {
                if (tz4.Partition == null)
                    tz4.Partition = ss.Partition;
            });

            if (missingPartitions != null)
                return missingPartitions as ActionResult<AddAccessPrivilegeGroupResponse>;

            missingPartitions = (await HolidayUserGroupDbUtils.IsHolidayUserGroupPartitionMatch(request.HUG, ss.Partition, DbContext)).ToAR<AddAccessPrivilegeGroupResponse, HolidayUserGroup>(this, (hug) =>
            {
                if (hug.Partition == null)
                    hug.Partition = ss.Partition;
            });

            if (missingPartitions != null)
                return missingPartitions as ActionResult<AddAccessPrivilegeGroupResponse>;

            ////APG CONFLICT RELATED QUERIES AND CHECKS START HERE -------------------

            ActionResult unconflicts = (await APGConflictUtils.InsertUnconflicts(request.UnconflictWith, DbContext, request.Name, ss.PartitionId)).ToAR<AddAccessPrivilegeGroupResponse, IEnumerable<APGConflict>>(this, (x) => { });

            // Unlike the other checks, this one returns only when ToAR gives an
            // ErrorToResponseResult. Any other result lets the request continue.
            if (unconflicts is ErrorToResponseResult<AddAccessPrivilegeGroupResponse>)
                return unconflicts as ErrorToResponseResult<AddAccessPrivilegeGroupResponse>;

            ProtectorNetLicense license = LicenseHandler.GetLicenseCopy();
            // A license with neither a floor limit nor a schedule-event limit counts as
            // isAbacaLicense. That flag is passed to ApplyOfflineRealTime when the settings are
            // checked.
            bool isAbacaLicense = license.MaximumFloors == null && license.MaximumScheduleEvents == null;
            result = request.ApplyOfflineRealTime(isAbacaLicense).ErrorsOrNothing2().ToAR<AddAccessPrivilegeGroupResponse, object>(this, (results) =>
            {
                // Nothing.
            }, true);

            if (result != null)
                return result as ActionResult<AddAccessPrivilegeGroupResponse>;

            // ToDbModel builds the group in the session's partition. Nothing is written until the
            // first SaveChangesAsync.
            AccessPrivilegeGroup dbAPG = request.ToDbModel(ss.Partition);

            if (request.Readers.Count > 0)
            {
                foreach (int readerId in request.Readers)
                {
                    // Each reader row points at dbAPG through its navigation property, so its
                    // group key is set when the group is inserted in the same save.
                    APGReaderAssignment apgReader = new APGReaderAssignment()
                    {
                        ReaderId = readerId,
                        AccessPrivilegeGroup = dbAPG
                    };
                    await DbContext.APGReaderAssignments.AddAsync(apgReader);
                }
            }

            if (request.Floors.Count > 0)
            {
                foreach (int floorId in request.Floors)
                {
                    // Floor rows link through the Apg navigation property, while reader and user
                    // rows use AccessPrivilegeGroup.
                    APGFloorAssignment apgFloor = new APGFloorAssignment()
                    {
                        FloorId = floorId,
                        Apg = dbAPG
                    };
                    await DbContext.APGFloorAssignments.AddAsync(apgFloor);
                }
            }

            if (request.Users.Count > 0)
            {
                // Duplicate user ids are collapsed, so users [4, 4, 9] give two link rows. Reader
                // and floor ids are not de-duplicated.
                foreach (int userId in request.Users.Distinct())
                {
                    UserApgAssignment apgUser = new UserApgAssignment()
                    {
                        UserId = userId,
                        AccessPrivilegeGroup = dbAPG
                    };
                    await DbContext.UserApgAssignments.AddAsync(apgUser);
                }
            }
            dbAPG.HolidayUserGroup = dbHolidayUserGroup;

            // The group is added after its link rows. The inserts still happen in one save, where
            // the group's row is written before the rows that depend on it.
            await DbContext.AccessPrivilegeGroups.AddAsync(dbAPG);

            // This first save assigns dbAPG.Id, which the conflict rows below need.
            await DbContext.SaveChangesAsync();

            #region Complete APG conflicts
            foreach (var conflict in request.UnconflictWith)
            {
                // Each exclusion becomes a row with the new group as ConflictedApgId and the
                // requested group as APGId. For example, an exclusion against group 12 at reader
                // 3, with new id 40, stores (40, 12, 3).
                var addedConflict = new APGConflict()
                {
                    ConflictedApgId = dbAPG.Id,
                    APGId = conflict.ConflictingApgId,
                    ConflictReaderId = conflict.ConflictReaderId
                };

                DbContext.APGConflicts.Add(addedConflict);
            }
            // The conflict rows are written in a second save, after the group and its assignments
            // are already stored.
            await DbContext.SaveChangesAsync();
            #endregion

            // The response carries the new group's id in IDs and sets Result to 1.
            return Ok(new AddAccessPrivilegeGroupResponse($"All reference IDs for user time zones exist in the database, started adding APG to database.. {dbAPG.Id} Id:APG Successfully added, Id returned in response:{dbAPG.Id}{Environment.NewLine}")
            {
                IDs = dbAPG.Id,
                Result = 1
            });
        }
    }
}
