/*
 * Each helper turns one card-field comparison into a card predicate and folds it into a LinqKit
 * user predicate, so that a user matches when any of their cards satisfies it. The caller threads
 * the same starter through successive calls to build up the conditions. Each helper returns the
 * combined expression.
 */
using System;
using System.Globalization;
using System.Linq;
using FE = System.Linq.Expressions;

using LinqKit;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        static FE.Expression<Func<Db.User, bool>> buildCardNameFilter(ExpressionStarter<Db.User> e, FilterCondition condition, FilterOperator op, string val)
        {
            // Wrapping the card predicate in AsQueryable().Any keeps it as an expression tree,
            // because Enumerable.Any would require a compiled delegate instead of an expression.
            var exp = FilterExtensions.DynamicExpression<Db.Card>("Name", op, typeof(string), val, true);
            return condition switch
            {
                FilterCondition.Or => e.Or(user => user
                    .Cards.AsQueryable().Any(exp)),
                FilterCondition.And => e.And(user => user
                    .Cards.AsQueryable().Any(exp)),
                _ => throw new ArgumentException("Unsupported FilterCondition for CardName filter")
            };
        }

        static FE.Expression<Func<Db.User, bool>> buildCardNumberFilter(ExpressionStarter<Db.User> e, FilterCondition condition, FilterOperator op, string val)
        {
            // Decimal takes priority, so "10" stays 10. "1A" fails as decimal, parses as hex 26
            // and is rewritten as "26". Input that fails both is passed on unchanged.
            if (!int.TryParse(val, out var intValue))
            {
                // If not a valid integer in decimal, try hex
                if (int.TryParse(val, NumberStyles.HexNumber, null, out var fromHex))
                    val = fromHex.ToString();
            }

            var exp = FilterExtensions.DynamicExpression<Db.Card>("CardNumber", op, typeof(int), val, true);
            return condition switch
            {
                FilterCondition.Or => e.Or(user => user
                    .Cards.AsQueryable().Any(exp)),
                FilterCondition.And => e.And(user => user
                    .Cards.AsQueryable().Any(exp)),
                _ => throw new ArgumentException("Unsupported FilterCondition for CardNumber filter")
            };
        }

        static FE.Expression<Func<Db.User, bool>> buildSiteCodeFilter(ExpressionStarter<Db.User> e, FilterCondition condition, FilterOperator op, string val)
        {
            // Site code is compared as an int with no hex fallback, so "1A" reaches the filter as
            // it is.
            var exp = FilterExtensions.DynamicExpression<Db.Card>("SiteCode", op, typeof(int), val, true);
            return condition switch
            {
                FilterCondition.Or => e.Or(user => user
                    .Cards.AsQueryable().Any(exp)),
                FilterCondition.And => e.And(user => user
                    .Cards.AsQueryable().Any(exp)),
                _ => throw new ArgumentException("Unsupported FilterCondition for SiteCode filter")
            };
        }
    }
}
