/*
 * Produces one page of the roll-call report. It passes the request's start date, the area ids and
 * a custom field id to QueryMuster, narrows the rows with an optional custom-field test, then
 * orders and pages them. It can also attach each person's custom field values. All reads run
 * inside one ambient transaction at read-uncommitted isolation, opened first and completed just
 * before the response is built. The filters, sort and paging compose onto the sequence from
 * QueryMuster and are materialised by ToDynamicListAsync, so custom field values are looked up
 * afterwards, only for users on the returned page.
 */
using System.Linq.Dynamic.Core;
using System.Transactions;
using LinqKit;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Linq.Expressions;
using ProtectorNet.DateHelpers;
using ProtectorNet.Database.SQL;
using System.Runtime.CompilerServices;

namespace ProtectorNet.Reports
{
    public partial class ReportQueries : IReportQueries
    {
        public async Task<ReportResponse<MusterReportEntry>> BuildMusterQuery(MusterReportBase request, IAdminSession session, MainDatabaseContext db, List<int> areaIds)
        {
            // Async flow must be enabled because the scope spans several awaits; without it the
            // ambient transaction would not follow the continuations. Leaving the block without
            // Complete, for example after an exception, disposes the scope uncommitted.
            using (var dbContext = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }, TransactionScopeAsyncFlowOption.Enabled))
            {
                int customFieldId = 0;
                // FieldName carries the custom field id as text. An empty or non-numeric name
                // leaves customFieldId at 0, so none of the operator filters below runs. The id is
                // also handed to QueryMuster.
                int.TryParse(request.CustomFieldQuery.FieldName, out customFieldId);
                var allData = await _databaseOperations.QueryMuster(db.Database.GetDbConnection(), request.StartDate.Value, areaIds, customFieldId);
                if (customFieldId > 0)
                {
                    // Only FieldValue is lowercased; FieldValue2 in the Between cases is used as
                    // given.
                    var value = request.CustomFieldQuery.FieldValue.ToLower();
                    switch (request.CustomFieldQuery.Operator)
                    {
                        // The three text operators keep a row when any one of its data strings
                        // matches, ignoring case. An empty value skips the filter and keeps every
                        // row.
                        case CustomFieldOperator.Contains:
                            if(!string.IsNullOrEmpty(value))
                                allData = allData.Where(a => CustomFieldData(a).Any(x => x.ToLower().Contains(value)));
                            break;
                        case CustomFieldOperator.StartsWith:
                            if (!string.IsNullOrEmpty(value))
                                allData = allData.Where(a => CustomFieldData(a).Any(x => x.ToLower().StartsWith(value)));
                            break;

                        case CustomFieldOperator.EndsWith:
                            if (!string.IsNullOrEmpty(value))
                                allData = allData.Where(a => CustomFieldData(a).Any(x => x.ToLower().EndsWith(value)));
                            break;

                        // Equals joins all data strings with single spaces and compares the whole
                        // text. For example, Data of Blue and Team becomes blue team and matches
                        // only the value blue team.
                        case CustomFieldOperator.Equals:
                            allData = allData.Where(a => string.Join(' ', CustomFieldData(a)).ToLower() == value);
                            break;
                        // The parse only decides whether the filter runs, and an unparsable value
                        // keeps every row. Rows are then compared as text, exactly as in Equals.
                        case CustomFieldOperator.EqualsDate:
                            {
                                DateTime startDate;
                                if (DateTime.TryParse(value, out startDate))
                                    allData = allData.Where(a => string.Join(' ', CustomFieldData(a)).ToLower() == value);
                            }
                            break;
                        case CustomFieldOperator.EqualsTime:
                            {
                                DateTime startDate;
                                if (DateTime.TryParse(value, out startDate))
                                    allData = allData.Where(a => string.Join(' ', CustomFieldData(a)).ToLower() == value);
                            }

                            break;

                        // Date bounds are inclusive: StartsOn keeps rows whose joined data parses
                        // to a time at or after the given one, and EndsOn keeps rows at or before
                        // it. A value that is empty or fails to parse leaves the rows unfiltered.
                        case CustomFieldOperator.StartsOn:
                            {
                                DateTime startDate;
                                if(!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out startDate))
                                    allData = allData.Where(a => DateTime.Parse(string.Join(' ', CustomFieldData(a))) >= startDate);
                            }
                            break;

                        case CustomFieldOperator.StartsOnTime:
                            {
                                DateTime startDate;
                                if(!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out startDate))
                                    allData = allData.Where(a => DateTime.Parse(string.Join(' ', CustomFieldData(a))) >= startDate);
                            }

                            break;

                        case CustomFieldOperator.EndsOn:
                            {
                                DateTime endDate;
                                if(!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out endDate))
                                    allData = allData.Where(a => DateTime.Parse(string.Join(' ', CustomFieldData(a))) <= endDate);
                            }
                            break;

                        case CustomFieldOperator.EndsOnTime:
                            {
                                DateTime endDate;
                                if(!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out endDate))
                                    allData = allData.Where(a => DateTime.Parse(string.Join(' ', CustomFieldData(a))) <= endDate);
                            }
                            break;

                        // Both values must be present and parse, otherwise no filter is applied. A
                        // row passes when its joined data lies between start and end, both ends
                        // included.
                        case CustomFieldOperator.Between:
                            {
                                DateTime startDate;
                                DateTime endDate;
                                if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(request.CustomFieldQuery.FieldValue2) && DateTime.TryParse(value, out startDate) && DateTime.TryParse(request.CustomFieldQuery.FieldValue2, out endDate))
                                    allData = allData.Where(a => DateTime.Parse(string.Join(' ', CustomFieldData(a))) >= startDate && DateTime.Parse(string.Join(' ', CustomFieldData(a))) <= endDate);
                            }
                            break;

                        // Unlike Between, both bounds are taken as times of the request's time zone
                        // and turned to UTC before comparing.
                        case CustomFieldOperator.BetweenTime:
                            {
                                DateTime startDate;
                                DateTime endDate;
                                if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(request.CustomFieldQuery.FieldValue2) && DateTime.TryParse(value, out startDate) && DateTime.TryParse(request.CustomFieldQuery.FieldValue2, out endDate))
                                    allData = allData.Where(a => DateTime.Parse(string.Join(' ', CustomFieldData(a))) >= TimeZoneInfo.ConvertTimeToUtc(startDate, SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone)) && DateTime.Parse(string.Join(' ', CustomFieldData(a)).Replace('+', ':')) <= TimeZoneInfo.ConvertTimeToUtc(endDate, SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone)));
                            }
                            break;


                    }
                }

                // Sorting must come before Skip and Take so that each page holds a fixed slice of
                // the area, last name, first name order.
                allData = allData.OrderBy(a => a.AreaName).ThenBy(a => a.LastName).ThenBy(a => a.FirstName);

                // CurrentPage is one-based: page 3 with PageSize 20 skips 40 rows and takes 20. A
                // PageSize of 0 returns every row unpaged.
                if(request.PageSize != 0)
                    allData = allData.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);
                var queryData = await allData.ToDynamicListAsync<MusterReportEntry>();

                // maxPages stays -1 unless both PageSize and CurrentPage are positive.
                int maxPages = -1;
                if (request.PageSize > 0 && request.CurrentPage > 0)
                    maxPages = (int)Math.Ceiling(queryData.Count() / (double)request.PageSize);

                if (request.IncludeCustomFields)
                {
                    // Definitions are limited to ones not soft-deleted and filtered for the
                    // session with the CreateCF and ViewCF permissions. Only their ids are passed
                    // on, to restrict which values are attached.
                    var customFieldQuery = db.UserDescriptionFields.FilterSoftDeleted().FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, Permissions.View_Users);
                    // With a site chosen, fields without a partition are kept, along with fields
                    // whose partition contains that site.
                    if (request.SiteId != null)
                        customFieldQuery = customFieldQuery.Include(a => a.Partition).ThenInclude(a => a.Sites).Where(a => a.PartitionId == null
                            || a.Partition.Sites.Any(x => x.Id == request.SiteId));
                    var customFieldIds = await customFieldQuery.Select(a => a.Id).ToListAsync();

                    // Values are fetched only for users on the returned page. Each value is loaded
                    // with its field definition and options, and the result is keyed by user id
                    // for AddCustomFieldValues.
                    var userIds = queryData.Select(d => d.UserId).Distinct();
                    var customFielValues = await db.Users.Include(u => u.CustomFieldValues).ThenInclude(cf => cf.DescriptionField).ThenInclude(cf => cf.FieldOptions).Where(
                        u => userIds.Any(m => m == u.Id)).ToDictionaryAsync(u => u.Id, u => u.CustomFieldValues);

                    queryData.ForEach(d =>
                    {
                        d.AddCustomFieldValues(customFielValues, customFieldIds);
                    });
                }

                // Marks the scope complete so that disposal at the end of the using block commits
                // rather than aborts.
                dbContext.Complete();

                return new ReportResponse<MusterReportEntry>(maxPages, request.CurrentPage, request.PageSize, queryData);
            }

        }

        /// <summary>
        /// The custom-field text a muster row is tested on: the value of the one field QueryMuster
        /// was given (empty when the user has none).
        /// </summary>
        private static string[] CustomFieldData(MusterReportEntry entry) => new[] { entry.CustomFieldValue ?? string.Empty };

    }
}
