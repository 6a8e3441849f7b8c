/*
 * Builds two CSV report downloads for an admin session: one of input configurations in chosen
 * partitions, and one of users whose columns depend on the caller's permission level. Each action
 * gets the database and admin session, runs a permission-filtered query, orders the rows and
 * passes column headers plus value selectors to GenerateCSVContent. The headers are listed in the
 * same order as the selectors that fill them. The bytes are returned as a FileContentResult with a
 * generated download name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.WebAPI.Common.Results;
using ProtectorNet.WebAPI.Common.Results.Specialized;

#nullable enable

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsController : SydeRo
    {
        public async Task<IActionResult> PostInputsConfigurationsReport(InputConfigurationReportCSV request, int[]? partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();


            // Only partitions that pass the permission filter and whose Id is in partitionIds are
            // kept, so a requested id the session may not see drops out.
            var partitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.INFO_PANEL 
                                                  | Permissions.INFO_SCP | Permissions.USER_SCP_LINKING_INFO)
                .Where(a => partitionIds.Contains(a.Id)).ToListAsync();
            
            // An empty list covers both no requested ids matching and none being permitted, and
            // either way the request fails validation.
            if (partitions == null || partitions.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));

            var query = BuildInputConfigurationQuery(session, db, partitions);
            // Sorting by site, panel and input index runs in memory on the awaited result, not in
            // the database.
            var data = (await query).OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToArray();
            
            // Time zone and holiday group are filled only for rows whose PanelType is
            // "IOInputConfiguration", and other rows get the not-applicable text. Affected outputs
            // are joined with commas into one cell.
            var fileContents = GenerateCSVContent(data, new[]
            {
                Lang.Reporting.Column_Partition,
                Lang.Reporting.Column_Site,
                Lang.Reporting.Column_Panel,
                Lang.Reporting.Column_Input,
                Lang.Reporting.Column_Usage,
                Lang.Reporting.Column_TimeZone,
                Lang.Reporting.Column_HolidayGroup,
                Lang.Reporting.Column_Action,
                Lang.Reporting.Column_AffectedOutputs,
            },
            a=>a.PartitionName,
            a=>a.SiteName,
            a=>a.PanelName,
            a=>a.InputName,
            a=>a.InputUsage, 
            a=>a.PanelType == "IOInputConfiguration" ? a.TimeZone : Lang.Generic.NotApplicable,
            a=>a.PanelType == "IOInputConfiguration" ? a.HolidayGroup : Lang.Generic.NotApplicable,
            a=>a.InputActionCode,
            a=>string.Join(",", a.TargetNames));

            var result = new FileContentResult(fileContents, "application/csv")
            {
                FileDownloadName = await GenerateFileName(Lang.Reporting.File_InputConfig, "csv")
            };

            return result;
        }

        public async Task<IActionResult> PostUserListReport(
            UserListReportCSV request,
            List<OrderBy>? orderBy)
        {
            var db = await GetDb();
            var session = await GetAdminSession();


            
            IQueryable<UserListView> query = db.UserListView.FilterUsersWithPermission(session, Permissions.USER_INFO_VIEW);



            // The whole filtered view is loaded here, so the ordering below works on the in-memory
            // list.
            var execQuery = (await query.ToListAsync())!;
            // This permission level alone decides whether personal details and custom description
            // fields are exported.
            PermissionResult permissions = session.PermissionSet.GetPermissionsFor(Permissions.USER_INFO_VIEW);

            // Custom description fields of the session's customer, without soft-deleted ones, are
            // read only for use under full access.
            var fields = await db.UserDescriptionFields.BindCustomer(session.CustomerId).FilterSoftDeleted().ToListAsync();

            var columns = new List<string>
            {
                Lang.Reporting.Column_Username,
                Lang.Reporting.Column_AccountType,
                Lang.Reporting.Column_Partition,
            };

            var queryColumns = new List<Expression<Func<UserListView, string>>>
            {
                a => a.Username,
                a => a.AccountTypeString,
                a => a.Partition
            };

            // Only FullAccess adds contact and name columns plus one column per custom field.
            // Other levels get just username, account type, partition and the status columns.
            if (permissions == PermissionResult.FullAccess)
            {
                columns.Add(Lang.Reporting.Column_Email);
                columns.Add(Lang.Reporting.Column_Title);
                columns.Add(Lang.Reporting.Column_Name);
                columns.Add(Lang.Reporting.Column_Surname);
                columns.Add(Lang.Reporting.Column_Company);
                columns.Add(Lang.Reporting.Column_AccountExpiresAt);

                queryColumns.Add(a => a.EMail);
                queryColumns.Add(a => a.Title);
                queryColumns.Add(a => a.Name);
                queryColumns.Add(a => a.Surname);
                queryColumns.Add(a => a.Company);
                queryColumns.Add(a => a.AccountExpiresAtString);

                foreach (var field in fields)
                {
                    columns.Add(field.Name);
                    // The id is copied per iteration so each selector reads its own field. With
                    // fields of Id 3 and 7, the two new columns show the values with Id 3 and 7,
                    // or null when the user has none.
                    var fieldId = field.Id;
                    queryColumns.Add(a => a.UserDescriptionFieldExpressions.Where(x=>x.Id == fieldId).Select(x=>x.Field).FirstOrDefault());
                }
            }

            // The status columns are appended for every permission level, after any full-access
            // columns.
            columns.Add(Lang.Reporting.Column_TwoFactorStatus);
            columns.Add(Lang.Reporting.Column_AccountDisabled);
            columns.Add(Lang.Reporting.Column_Locked);
            columns.Add(Lang.Reporting.Column_LockedUntil);

            queryColumns.Add(a => a.TwoFactorAuthenticationEnumString);
            queryColumns.Add(a => a.AccountDisabled);
            queryColumns.Add(a => a.AccountLocked);
            queryColumns.Add(a => a.LockedUntil);



            var list = execQuery;

            if (orderBy != null)
            {
                // Entries are applied from last to first, each one re-sorting the whole list. With
                // orderBy [Surname, Name] the list is sorted by Name, then by Surname.
                for (int i = orderBy.Count - 1; i >= 0; i--)
                {
                    var order = orderBy[i];

                    list = list.AsQueryable().OrderBy(order.Expression, order.Ascending).ToList();
                }
            }
            else
            {
                // Without orderBy, rows are ordered by username.
                list = list.AsQueryable().OrderBy(a => a.Username).ToList();
            }

            
            // columns and queryColumns were built in step, so header and selector positions match.
            var fileContents = GenerateCSVContent(list, columns.ToArray(), queryColumns.ToArray());

            var result = new FileContentResult(fileContents, "application/csv")
            {
                FileDownloadName = await GenerateFileName(Lang.Reporting.File_Users, "csv")
            };

            return result;
        }
    }
}
