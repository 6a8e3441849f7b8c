/*
 * Narrows a user query to those whose value for one custom field passes a chosen test. FieldName
 * carries the field's numeric id, and each operator case adds a predicate over the user's
 * CustomFieldValues rows for that id. Text tests run on the stored Value string. Date and time
 * tests pass a comparison on Value, typed as DateTime?, to FilterExtensions.DynamicExpression. The
 * query is only composed here, never run, and only the Equals case reads the database.
 */
using ProtectorNet.NCE;
using Microsoft.EntityFrameworkCore;
using LinqKit;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Auth;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ProtectorNet.Reports
{
    public partial class ReportQueries : IReportQueries
    {
        /// <summary>
        /// Returns the query with one more condition, or unchanged when the field id or value can't
        /// be used. Each case calls Where on the incoming query, so the new test is ANDed with any
        /// filters already on it.
        /// </summary>
        async Task<IQueryable<User>> BuildCustomFieldFilter(MainDatabaseContext db, IQueryable<User> query, CustomFieldQuery customField)
        {
            // FieldName must parse as an int field id. An empty or non-numeric name leaves the
            // query unfiltered and the switch is never reached.
            if (!string.IsNullOrEmpty(customField.FieldName) && int.TryParse(customField.FieldName, out int fieldId))
            {
                var op = customField.Operator;
                switch (op)
                {
                    case CustomFieldOperator.Contains:
                        // An empty search value adds no condition, so every user stays. StartsWith
                        // and EndsWith use the same guard.
                        if (!string.IsNullOrEmpty(customField.FieldValue))
                        {
                            query = query.Where(a => a.CustomFieldValues.Any(b =>
                                b.DescriptionFieldId == fieldId &&
                                b.Value.Contains(customField.FieldValue)));
                        }
                        break;
                    case CustomFieldOperator.EndsWith:
                        if (!string.IsNullOrEmpty(customField.FieldValue))
                        {
                            query = query.Where(a => a.CustomFieldValues.Any(b =>
                                b.DescriptionFieldId == fieldId &&
                                b.Value.EndsWith(customField.FieldValue)));
                        }
                        break;
                    case CustomFieldOperator.Equals:
                        // The field's definition is loaded to learn its type, because a checkbox a
                        // user never saved may have no value row at all.
                        var customFieldDescription = await db.UserDescriptionFields.FirstOrDefaultAsync(f => f.Id == fieldId);
                        if (customFieldDescription?.Type != ProtectorNet.CommonActors.UserDescriptionType.Checkbox)
                        {
                            // Non-checkbox fields compare the whole stored text exactly. With no
                            // empty-value guard, an empty FieldValue matches only rows whose
                            // stored value is empty.
                            query = query.Where(a => a.CustomFieldValues.Any(b =>
                                                   b.DescriptionFieldId == fieldId &&
                                                   b.Value == customField.FieldValue));
                        }
                        else
                        {
                            // A request for "" or "false" keeps users with no row for this field
                            // as well as users whose row holds "false". For example, of three
                            // users holding "true", "false" and no row, only the first is dropped.
                            if (customField.FieldValue == "" || customField.FieldValue == "false")
                            {
                                query = query.Where(a => !a.CustomFieldValues.Any(b =>
                                        b.DescriptionFieldId == fieldId) || a.CustomFieldValues.Any(b =>
                                        b.DescriptionFieldId == fieldId &&
                                        b.Value == "false"));

                            }
                            else
                            {
                                // Any other checkbox value, such as "true", needs a stored row
                                // with exactly that text, so users without a row are excluded.
                                query = query.Where(a => a.CustomFieldValues.Any(b =>
                                                   b.DescriptionFieldId == fieldId &&
                                                   b.Value == customField.FieldValue));
                            }
                            
                        }
                        break;
                    case CustomFieldOperator.EqualsDate:
                        // Parsing here validates the input. A value that does not parse as a date
                        // adds no condition.
                        if (DateTime.TryParse(customField.FieldValue, out var date))
                        {
                            // Taking .Date cuts the time to midnight before the value is turned
                            // back into text in the current culture's format. The value handed to
                            // Equals is therefore the start of that day, not the time the caller
                            // typed.
                            var expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.EQ, typeof(DateTime?), date.Date.ToString());
                            // AsQueryable makes Any bind to the Queryable overload, which accepts
                            // the expression tree from DynamicExpression, so the test stays part
                            // of the query. The inner Where first limits the rows to this field.
                            query = query.Where(e=> e.CustomFieldValues.AsQueryable().Where(u=>u.DescriptionFieldId == fieldId).Any(expressionPredicate));
                        }
                        break;
                    case CustomFieldOperator.EqualsTime:
                        if (DateTime.TryParse(customField.FieldValue, out var time))
                        {
                            // The time variants pass the caller's original text, so any time of
                            // day in it is kept, unlike the date variants, which truncate to
                            // midnight.
                            var expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.EQ, typeof(DateTime?), customField.FieldValue);
                            query = query.Where(e => e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicate));
                        }
                        break;
                    case CustomFieldOperator.StartsWith:
                        if (!string.IsNullOrEmpty(customField.FieldValue))
                        {
                            query = query.Where(a => a.CustomFieldValues.Any(b =>
                                b.DescriptionFieldId == fieldId &&
                                b.Value.StartsWith(customField.FieldValue)));
                        }
                        break;
                    case CustomFieldOperator.StartsOn:
                        // An empty value is rejected before parsing. A missing or unparseable
                        // value leaves the query unchanged.
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out var startDate))
                        {
                            var expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.GTE, typeof(DateTime?), startDate.Date.ToString());
                            query = query.Where(e => e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicate));
                        }
                            break;
                    case CustomFieldOperator.StartsOnTime:
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out var startTime))
                        {
                            var expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.GTE, typeof(DateTime?), customField.FieldValue);
                            query = query.Where(e => e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicate));
                        }
                            break;
                    case CustomFieldOperator.EndsOn:
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out var endDate))
                        {
                            // The limit is midnight at the start of the parsed day, the same
                            // truncation StartsOn uses.
                            var expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.LTE, typeof(DateTime?), endDate.Date.ToString());
                            query = query.Where(e => e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicate));
                        }
                            break;
                    case CustomFieldOperator.EndsOnTime:
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out var endTime))
                        {
                            var expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.LTE, typeof(DateTime?), customField.FieldValue);
                            query = query.Where(e => e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicate));
                        }
                            break;
                    case CustomFieldOperator.Between:
                        // Both limits must parse, and FieldValue2 is the upper one. If either
                        // fails, the query is returned unchanged.
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out var startDateBetween) && DateTime.TryParse(customField.FieldValue2, out var endDateBetween))
                        {
                            var expressionPredicateGreater = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.GTE, typeof(DateTime?), startDateBetween.Date.ToString());
                            var expressionPredicateLess = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.LTE, typeof(DateTime?), endDateBetween.Date.ToString());
                            // The lower and upper limits are each tested with their own Any over
                            // this field's rows, and a user is kept only when both hold.
                            query = query.Where(e => e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicateGreater)
                                                    && e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicateLess));
                        }
                            break;
                    case CustomFieldOperator.BetweenTime:
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out var startTimeBetween) && DateTime.TryParse(customField.FieldValue2, out var endTimeBetween))
                        {
                            var expressionPredicateGreater = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.GTE, typeof(DateTime?), customField.FieldValue);
                            // Both limits are passed as the caller's text, so their times of day
                            // are kept.
                            var expressionPredicateLess = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", FilterOperator.LTE, typeof(DateTime?), customField.FieldValue2);
                            query = query.Where(e => e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicateGreater)
                                                    && e.CustomFieldValues.AsQueryable().Where(u => u.DescriptionFieldId == fieldId).Any(expressionPredicateLess));
                        }
                            break;
                    default:
                        break;

                }
            }

            // The result is still an unexecuted query, and the caller decides when it runs against
            // the database.
            return query;
        }
    }
}
