/*
 * Checks whether giving a user a given access privilege group would conflict with the user's
 * existing access. It loads the group's assigned reader ids and floor ids, skipping any group that
 * has DeletedOn set. It then hands them, with the user id and the context's own connection, to
 * _databaseOperations.QueryAPGToUserValidityCheck, which returns the conflicts. A missing or
 * deleted group produces an empty result.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Mvc;
using System.Security;

using ProtectorNet.TaskManager;
using ProtectorNet.CacheTools;
using ProtectorNet.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Email;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.STID.Server;
using ProtectorNet.ModelBinder;
using ProtectorNet.Db;
using Microsoft.FeatureManagement;
using ProtectorNet.Database.SQL;

using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        /// user is dereferenced for its Id, so it must be non-null. The result is always a list and
        /// never null.
        /// </summary>
        private async Task<IEnumerable<APGConflict>> ValidateApgUserCollision(MainDatabaseContext db, User user, int newAPGId)
        {
            var conflicts = new List<APGConflict>();

            // Projecting to just the two id lists loads only those columns rather than whole
            // entities. FirstOrDefaultAsync returns null when no live group has this id.
            var newGroupAccess = await db
                .AccessPrivilegeGroups
                .Where(a => a.Id == newAPGId && a.DeletedOn == null)
                .Select(a => new {
                    Readers = a.ReadersAssigned.Select(c => c.ReaderId).ToList(),
                    Floors =  a.FloorsAssigned.Select(c => c.FloorId).ToList()
                }).FirstOrDefaultAsync();

            if (newGroupAccess != null)
            {
                // GetDbConnection returns the connection behind this context, so the check runs on
                // the same database connection as the EF query.
                conflicts.AddRange(await _databaseOperations.QueryAPGToUserValidityCheck(db.Database.GetDbConnection(), user.Id, newGroupAccess.Readers, newGroupAccess.Floors));
            }

            return conflicts;
        }
    }
}
