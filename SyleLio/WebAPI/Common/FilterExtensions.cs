/*
 * Turns filter strings from API calls into LinqKit predicates over a model type. Filter splits
 * each group into a group condition and comparison elements. Each element's column is checked
 * against the model's readable properties or handled by a custom column handler, and its
 * comparison is built with DynamicExpression or DynamicContains. Element predicates are joined
 * with And or Or into one group predicate, and the group predicates are joined the same way into
 * the result. The other Dynamic helpers build single lambdas for list membership or runtime type
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Web;
using LinqKit;

namespace ProtectorNet.WebAPI.Common;


public static class FilterExtensions
{
    /// <summary>
    /// Lists the operators that become a plain binary comparison; CO is absent because it is built
    /// as a lowercase Contains call instead. Because this is an expression-bodied property, it
    /// builds a new dictionary on every read.
    /// </summary>
    private static Dictionary<FilterOperator, ExpressionType> operatorMap => new Dictionary<FilterOperator, ExpressionType>()
    {
        { FilterOperator.EQ, ExpressionType.Equal },
        { FilterOperator.LT, ExpressionType.LessThan },
        { FilterOperator.LTE, ExpressionType.LessThanOrEqual },
        { FilterOperator.GT, ExpressionType.GreaterThan },
        { FilterOperator.GTE, ExpressionType.GreaterThanOrEqual }
    };




    /// <summary>
    /// Each group has the form "cond,cond~Column~OP~value,...", where the first item says how the
    /// group joins earlier groups. Example: "or,and~Name~EQ~Bob,or~Age~GT~30" gives (Name == "Bob"
    /// || Age &gt; 30), which is ORed onto the result. Conditions are parsed ignoring case, but
    /// operators must match exactly in case. Splitting on ',' and '~' happens before HTML decoding,
    /// so a value can carry those characters as HTML entities.
    /// </summary>
    public static ExpressionStarter<T> Filter <T>(this string[] conditionGroups, Dictionary<string, Func<ExpressionStarter<T>, FilterCondition, FilterOperator, string, Expression<Func<T, bool>>>> customColumns = null, List<string> excludedColumns = null)
    {
        // This will get us all properties of the generic object T that are publicly readable
        var scalarProperties = typeof(T).GetProperties().Where(e => e.IsPubliclyReadable());

        // A LinqKit starter takes its first And or Or as the whole predicate, so the first group
        // is not combined with any constant.
        var mainExp = PredicateBuilder.New<T>();

        // Iterate over the mainline groups
        foreach (var group in conditionGroups)
        {
            // Split each line into it's components
            var unions = group.Split(",");
            var unionExp = PredicateBuilder.New<T>();

            // Determine the correct condition
            if (!Enum.TryParse(unions[0], true, out FilterCondition condition))
                throw new ArgumentException("Invalid condition specified " + unions[0]);

            // Skip the first element, loop over the rest of the elements
            foreach (var element in unions.Skip(1))
            {
                // Split the element into all it's components
                var parts = element.Split('~');
                
                // Validate that we got the correct number of components
                if (parts.Length != 4)
                    throw new ArgumentException($"Invalid expression format, expected 3 items, received {parts.Length}");
                    
                // Validate the condition
                if (!Enum.TryParse(parts[0], true, out FilterCondition subCond))
                    throw new ArgumentException("Invalid condition specified, received " + parts[0]);

                // Comparison on which column within the model
                var column = parts[1];

                // Validate the specified operator
                if (!Enum.TryParse(parts[2], out FilterOperator oper))
                    throw new ArgumentException("Invalid operator specified, received " + parts[2]);

                // Get the value
                var value = HttpUtility.HtmlDecode(parts[3]);

                Expression<Func<T, bool>> sub = null;

                // A custom handler is looked up by the exact column text. It receives the current
                // group predicate, the element's condition, its operator and the decoded value,
                // and returns the element's predicate. This path skips the property check and the
                // excluded-column check.
                if (customColumns != null && customColumns.TryGetValue(column, out var customExpGetter)) sub = customExpGetter(unionExp, subCond, oper, value);
                else
                {
                    // Validate that the column refers to a known value within the model
                    var colInfo = scalarProperties.Where(e => e.Name == column).FirstOrDefault();
                    // A column must match a readable property name exactly, with case, and must
                    // not appear in excludedColumns.
                    if (colInfo == null || (excludedColumns != null && excludedColumns.Contains(column)))
                        throw new ArgumentException("Filter specified invalid column " + column);

                    // Validate that the operator can be used
                    if (operatorMap.ContainsKey(oper))
                    {
                        sub = DynamicExpression<T>(column, oper, colInfo.PropertyType, value);
                    }
                    else if (oper == FilterOperator.CO)
                    {
                        sub = DynamicContains<T>(column, value);
                    }
                }

                // Only And and Or are handled here; an element with any other FilterCondition adds
                // nothing to the group.
                switch (subCond)
                {
                    case FilterCondition.And: unionExp = unionExp.And(sub); break;
                    case FilterCondition.Or: unionExp = unionExp.Or(sub); break;
                }

            }

            // Once we've handled all of this union, we add it to the primary query list based on it's condition
            switch (condition)
            {
                // In the same way, a group whose condition is neither And nor Or is not added to
                // the result.
                case FilterCondition.And: mainExp = mainExp.And(unionExp); break;
                case FilterCondition.Or: mainExp = mainExp.Or(unionExp); break;
            }
        }

        return mainExp;

    }





    /*
     *  Builds a comparison expression on a column that attempts to standardize data lookups against the
     *  Operator components that were passed by the API call.
     */
    public static Expression<Func<T, bool>> DynamicExpression <T>(string columnName, FilterOperator operand, Type valType, string value, bool filterDeleted = false)
    {
        // Builds e => e.Column OP constant. Example: column Age of type int with GT and value "30"
        // gives e => e.Age > 30. The value text is converted to the property type, so text that
        // does not convert throws. MakeBinary also throws when the type has no such operator, as
        // with LessThan on strings.
        var param = Expression.Parameter(typeof(T), "e");
        Expression left = Expression.Property(param, columnName);
        ConstantExpression right = null;


        // This is some horrible code
        if (valType == typeof(DateTime?))
        {
            // For DateTime? columns the property is recast through object to DateTime?, so both
            // sides share one nullable type. A value that parses is compared as UTC; one that does
            // not parse becomes a null constant, so EQ then matches rows with no date.
            left = Expression.Convert(Expression.Convert(left, typeof(object)), typeof(DateTime?));
            if (DateTime.TryParse(value, out var realDateTime)) right = Expression.Constant(realDateTime.ToUniversalTime(), valType);
            else right = Expression.Constant(null, valType);
        }
        else
        {
            // Enum columns take a member name or its number through Enum.Parse. The parse is
            // case-sensitive here and throws on unknown names.
            if (valType.IsEnum) right = Expression.Constant(Enum.Parse(valType, value), valType);
            else right = Expression.Constant(Convert.ChangeType(value, valType), valType);
        }

        
        if (!operatorMap.TryGetValue(operand, out var oper))
            throw new ArgumentException("DynamicExpression does not support operator " + operand.ToString());

        BinaryExpression binary = Expression.MakeBinary(oper, left, right);
        
        // Adds e.DeletedOn == null, so rows with a DeletedOn value drop out. T must then have a
        // DeletedOn property, or Expression.Property throws.
        if (filterDeleted)
        {
            MemberExpression del = Expression.Property(param, "DeletedOn");
            var deleteExpression = Expression.Equal(del, Expression.Constant(null, del.Type));
            binary = Expression.AndAlso(binary, deleteExpression);
        }

        return Expression.Lambda<Func<T, bool>>(binary, param);
    }






    /// <summary>
    /// Builds a case-insensitive substring test: value "Bob" on column Name gives e =&gt;
    /// e.Name.ToLower().Contains("bob"). The column must be a string property for the ToLower call
    /// to bind.
    /// </summary>
    public static Expression<Func<T, bool>> DynamicContains <T>(string columnName, string value)
    {
        var param = Expression.Parameter(typeof(T), "e");
        var memberExpression = Expression.Property(param, columnName);
        var constantExpression = Expression.Constant(value.ToLower());

        var toLower = typeof(string).GetMethod("ToLower", new Type[0]);

        MethodInfo start = typeof(string).GetMethod("Contains", new Type[] { typeof(string) });
        var lower = Expression.Call(memberExpression, toLower);
        MethodCallExpression call = Expression.Call(lower, start, constantExpression);

        return Expression.Lambda<Func<T, bool>>(call, param);
    }





    /// <summary>
    /// Builds a runtime type test on e itself: value "a|b" with mapping entries a and b gives e
    /// =&gt; e is A | e is B, joined with a non-short-circuit Or. The value is lowercased before
    /// lookup, so the mapping keys must be lowercase. An empty value or an unknown key throws.
    /// </summary>
    public static Expression<Func<T, bool>> DynamicAnyType <T>(string value, Dictionary<string, Type> mapping)
    {
        var param = Expression.Parameter(typeof(T), "e");

        if (String.IsNullOrEmpty(value))
            throw new ArgumentNullException($"No value specified to DynamicAnyType<{typeof(T)}");

        var types = value.ToLower().Split("|");
        Expression exp = null;

        foreach (var type in types)
        {
            if (!mapping.ContainsKey(type))
                throw new ArgumentOutOfRangeException("Value " + type + " is not in the mapping dictionary");

            var convert = Expression.TypeIs(param, mapping[type]);
            if (exp == null) exp = convert;
            else exp = Expression.MakeBinary(ExpressionType.Or, exp, convert);
        }

        return Expression.Lambda<Func<T, bool>>(exp, param);
    }

    /// <summary>
    /// Builds e =&gt; list.Contains(e.Column) from the '|'-separated value, converting each item to
    /// TV with Convert.ChangeType. So "1|2|3" with TV int keeps rows whose column is 1, 2 or 3. The
    /// column's type must be TV for the call to bind.
    /// </summary>
    public static Expression<Func<T, bool>> DynamicAny<T, TV>(string columnName, string value)
    {
        var param = Expression.Parameter(typeof(T), "e");
        var left = Expression.Property(param, columnName);

        // Transform the TV into a list of the expected column values.
        // Add the GUIDs to the list and get it's expression node
        var values = value.Split("|").Select(e => (TV)Convert.ChangeType(e, typeof(TV))).ToList();
        var list = Expression.Constant(values);
        var miContains = typeof(List<TV>).GetMethod("Contains", new Type[] { typeof(TV)});

        return Expression.Lambda<Func<T, bool>>(Expression.Call(list, miContains, left), param);
    }



    public static Expression<Func<T, bool>> DynamicAll <T, TV>(string columnName, string value)
    {
        var param = Expression.Parameter(typeof(T), "e");
        var left = Expression.Property(param, columnName);

        // Transform the TV into a list of the expected column values.
        // Add the GUIDs to the list and get it's expression node
        var values = value.Split("|").Select(e => (TV)Convert.ChangeType(e, typeof(TV))).ToList();
        var list = Expression.Constant(values);
        var miContains = typeof(Enumerable).GetMethods().First(m => m.Name == "All" && m.GetParameters().Length == 2).MakeGenericMethod(typeof(TV));
        var item = Expression.Parameter(typeof(TV), "v");
        var predicate = Expression.Lambda<Func<TV, bool>>(Expression.Equal(item, left), item);

        return Expression.Lambda<Func<T, bool>>(Expression.Call(miContains, list, predicate), param);
    }

    /// <summary>
    /// Builds the test of an int reached through selector: with EQ the '|'-separated values are a
    /// list the int must be in ("1|2" keeps 1 and 2), with the other operators the one value is
    /// compared. The condition is applied by Filter, which joins the result.
    /// </summary>
    public static Expression<Func<T, bool>> DynamicInt32<T>(Expression<Func<T, int>> selector, FilterCondition condition, FilterOperator op, string value)
    {
        if (op == FilterOperator.EQ || op == FilterOperator.CO)
        {
            var values = value.Split("|").Select(int.Parse).ToList();
            var miContains = typeof(List<int>).GetMethod("Contains", new Type[] { typeof(int) });
            return Expression.Lambda<Func<T, bool>>(Expression.Call(Expression.Constant(values), miContains, selector.Body), selector.Parameters);
        }
        if (!operatorMap.TryGetValue(op, out var oper))
            throw new ArgumentException("DynamicInt32 does not support operator " + op.ToString());
        return Expression.Lambda<Func<T, bool>>(Expression.MakeBinary(oper, selector.Body, Expression.Constant(int.Parse(value))), selector.Parameters);
    }

    /// <summary>
    /// Builds e =&gt; e.Tags.Any(t =&gt; ids.Contains(t.Id)) from the '|'-separated tag ids, so "3|7"
    /// keeps the rows tagged 3 or 7.
    /// </summary>
    public static Expression<Func<T, bool>> DynamicTag<T>(Expression<Func<T, IEnumerable<ProtectorNet.Db.Tag>>> tags, Expression<Func<ProtectorNet.Db.Tag, int>> idSelector, FilterCondition condition, FilterOperator op, string value)
    {
        var values = value.Split("|").Select(int.Parse).ToList();
        var miContains = typeof(List<int>).GetMethod("Contains", new Type[] { typeof(int) });
        var tagTest = Expression.Lambda<Func<ProtectorNet.Db.Tag, bool>>(Expression.Call(Expression.Constant(values), miContains, idSelector.Body), idSelector.Parameters);
        var any = typeof(Enumerable).GetMethods().First(m => m.Name == nameof(Enumerable.Any) && m.GetParameters().Length == 2).MakeGenericMethod(typeof(ProtectorNet.Db.Tag));
        return Expression.Lambda<Func<T, bool>>(Expression.Call(any, tags.Body, tagTest), tags.Parameters);
    }

}
