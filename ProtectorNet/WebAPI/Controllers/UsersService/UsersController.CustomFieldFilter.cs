/*
 * Adds one custom-description-field condition to a LinqKit predicate over users. The value is
 * normalised first for date fields. It is then built into a predicate on a single field-value row.
 * That predicate is wrapped so a user matches when any of their values for this field satisfies
 * it. The result is joined to the incoming predicate with And or Or.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.RealTime.Abstract;
using LinqKit;


#nullable enable

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Users service", "Manage users")]
    public partial class UsersController : SydeRo
    {
        #region General Methods
        /// <summary>
        /// Returns the predicate that LinqKit's And or Or builds from e and the new condition. Any
        /// condition other than those two throws.
        /// </summary>
        Expression<Func<User, bool>> ApplyUserDescriptionFilter(ExpressionStarter<User> e, FilterCondition condition, FilterOperator op, string val, UserDescriptionField cf)
        {
            if (cf.Type == UserDescriptionType.Date)
            {
                DateTime dt;
                // Text that does not parse is passed on unchanged. Parsed text without an offset
                // counts as local time, so ToUniversalTime shifts it by the server's offset before
                // it is formatted.
                if (DateTime.TryParse(val, out dt))
                {
                    val = dt.ToUniversalTime().ToString("M/d/yyyy h:mm:ss tt");
                }
            }

            Expression<Func<UserDescriptionFieldValue, bool>> expressionPredicate = null;
            // Contains always compares text, so on date fields it matches against the normalised
            // string form.
            if (op == FilterOperator.CO)
                expressionPredicate = FilterExtensions.DynamicContains<UserDescriptionFieldValue>("Value", val);
            else{
                // Other operators on date fields convert to DateTime?, so comparisons are
                // chronological rather than textual.
                if (cf.Type == UserDescriptionType.Date)
                    expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", op, typeof(DateTime?), val);
                else
                    expressionPredicate = FilterExtensions.DynamicExpression<UserDescriptionFieldValue>("Value", op, typeof(string), val);
            }

            switch (condition)
            {
                case FilterCondition.Or:
                    // Only the exact lowercase "false" takes this path. A user with no value row
                    // for this field then also matches.
                    if (cf.Type == UserDescriptionType.Checkbox && val == "false")
                        return e.Or(q => q.CustomFieldValues.Any(e => e.DescriptionFieldId == cf.Id) == false || q.CustomFieldValues.Where(e => e.DescriptionFieldId == cf.Id).AsQueryable().Any(expressionPredicate));
                    else
                        return e.Or(q => q.CustomFieldValues.Where(e => e.DescriptionFieldId == cf.Id).AsQueryable().Any(expressionPredicate));
                case FilterCondition.And:
                    // Same rule as the Or branch, so an unset yes/no field counts as "false" under
                    // either condition.
                    if (cf.Type == UserDescriptionType.Checkbox && val == "false")
                        return e.And(q => q.CustomFieldValues.Any(e => e.DescriptionFieldId == cf.Id) == false || q.CustomFieldValues.Where(e => e.DescriptionFieldId == cf.Id).AsQueryable().Any(expressionPredicate));
                    else
                        return e.And(q => q.CustomFieldValues.Where(e => e.DescriptionFieldId == cf.Id).AsQueryable().Any(expressionPredicate));
                default: break;
            }
            throw new ArgumentException("Unsupported FilterCondition for UserId filter");
        }
        #endregion
    }
}
