/*
 * Applies a list of named property changes to a model object through reflection, for patch-style
 * updates. Bind collects the model's properties marked with SupportsModelBindingAttribute. For
 * each change it finds the matching property, runs the first custom check registered for it
 * against the optional database context, and hands the change to a type-specific handler that
 * parses the value and sets it. Changes are applied one at a time in input order, so an exception
 * on one change leaves the earlier ones already set on the model.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.ModelBinder;

public static class ModelBinder
{
    /// <summary>
    /// Binds without a database context, for models whose changes need no checks against it.
    /// </summary>
    public static Task Bind<T>(T model, IEnumerable<PatchPropertyUpdate> changes) =>
        Bind<T, DbContext>(model, changes);

    /// <summary>
    /// Extension entry point. It throws InvalidPropertySpecifiedException for a name not among the
    /// marked properties, InvalidPropertyValidationException when a check fails, and
    /// InvalidPropertyTypeSpecifiedException for an unsupported property type.
    /// </summary>
    public static async Task Bind<T, CT>(
        this T model,
        IEnumerable<PatchPropertyUpdate> changes,
        CT? context = default,
        params ModelBinderCustomCheck<T, CT>[] customChecks)
        where CT : DbContext
    {
        // Uses the runtime type rather than T, so marked properties declared on a derived type are
        // found too; attributes inherited from base declarations count because inherit is true.
        IEnumerable<PropertyInfo> props = model!
            .GetType()
            .GetProperties()
            .Where(a => a.GetCustomAttributes(typeof(SupportsModelBindingAttribute), true).Any());

        foreach (PatchPropertyUpdate change in changes)
        {
            // Name matching is exact and case-sensitive; a change naming an unmarked or unknown
            // property is rejected rather than skipped.
            PropertyInfo prop = props.Where(a => a.Name == change.Name).FirstOrDefault() ??
                                throw new InvalidPropertySpecifiedException(change.Name);

            // Unwraps Nullable<T> so int? and int reach the same branch below; the handlers check
            // prop.PropertyType again to decide whether null is allowed.
            Type propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

            // A selector for a value-type property such as x => x.Age is compiled as
            // Convert(x.Age) to fit the object return type, so its body is a UnaryExpression
            // wrapping the member access; a reference-type selector is a plain MemberExpression.
            ModelBinderCustomCheck<T, CT>? customCheck = customChecks
                .Where(a => a.Property.Body is MemberExpression ?
                                (a.Property.Body as MemberExpression)!.Member.Name == change.Name :
                                ((a.Property.Body as UnaryExpression)!.Operand as MemberExpression)!.Member.Name ==
                                change.Name)
                .FirstOrDefault();

            if (customCheck != null)
            {
                // The check receives the raw incoming value, before any handler parses or converts
                // it.
                ValidationResult result = await customCheck.ValidityCheck(context!, model, prop, change.Value);
                if (result != ValidationResult.Success)
                    throw new InvalidPropertyValidationException(result);
            }

            if (propType == typeof(DateTime) || propType == typeof(DateTime?))
            {
                HandleDateTime(model, prop, change);
            }
            else if (propType == typeof(short) || propType == typeof(short?))
            {
                HandleInt16(model, prop, change);
            }
            else if (propType == typeof(int) || propType == typeof(int?))
            {
                HandleInt32(model, prop, change);
            }
            else if (propType == typeof(long) || propType == typeof(long?))
            {
                HandleInt64(model, prop, change);
            }
            else if (propType == typeof(string))
            {
                HandleString(model, prop, change);
            }
            else if (propType == typeof(char) || propType == typeof(char?))
            {
                HandleChar(model, prop, change);
            }
            else if (propType == typeof(bool) || propType == typeof(bool?))
            {
                HandleBool(model, prop, change);
            }
            else if (propType == typeof(byte) || propType == typeof(byte?))
            {
                HandleByte(model, prop, change);
            }
            else if (propType.IsEnum || prop.GetValue(model) is Enum)
            {
                HandleEnum(model, prop, change);
            }
            else
            {
                // Any other type, such as decimal, double or Guid, ends the whole bind with an
                // exception.
                throw new InvalidPropertyTypeSpecifiedException(change.Name, propType);
            }
        }
    }

    private static void HandleEnum(object model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        if (change.Value == null)
        {
            prop.SetValue(model, null);
            return;
        }

        Type underlyingType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
        // Numeric text such as "2" maps by underlying value, even to a value with no named member;
        // any other text is parsed as a case-sensitive member name, and an unknown name throws.
        if (int.TryParse(change.Value?.ToString(), out int val))
            prop.SetValue(model, Enum.ToObject(underlyingType, val));
        else
            prop.SetValue(model, Enum.ToObject(underlyingType, Enum.Parse(underlyingType, change.Value!.ToString()!)));
    }

    private static void HandleByte(object model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        if (prop.PropertyType == typeof(byte?) && change.Value == null)
        {
            prop.SetValue(model, null);
        }
        else
        {
            // For a non-nullable byte, null becomes 0; non-numeric text or a number outside 0 to
            // 255 throws from byte.Parse.
            byte parsed = change.Value == null ? (byte) 0 : byte.Parse(change.Value!.ToString()!);
            prop.SetValue(model, parsed);
        }
    }

    private static void HandleBool<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        if (prop.PropertyType == typeof(bool?) && change.Value == null)
        {
            prop.SetValue(model, null);
        }
        else
        {
            // Null gives false; only "true" or "false" text (any case, surrounding whitespace
            // allowed) parses, and anything else throws.
            bool parsed = change.Value != null && bool.Parse(change.Value!.ToString()!);
            prop.SetValue(model, parsed);
        }
    }

    private static void HandleChar<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        if (prop.PropertyType == typeof(char?) && change.Value == null)
        {
            prop.SetValue(model, null);
        }
        else
        {
            // char.Parse needs exactly one character, so "ab" or "" throws.
            char parsed = change.Value == null ? '\0' : char.Parse(change.Value!.ToString()!);
            prop.SetValue(model, parsed);
        }
    }

    private static void HandleString<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        string? value = change.Value?.ToString();
        // Only non-empty values are trimmed; null stays null and whitespace-only text becomes an
        // empty string.
        if (!string.IsNullOrEmpty(value))
            value = value.Trim();

        prop.SetValue(model, value);
    }

    private static void HandleInt64<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        if (prop.PropertyType == typeof(long?) && change.Value == null)
        {
            prop.SetValue(model, null);
        }
        else
        {
            // Null, non-numeric or out-of-range input for a non-nullable long leaves the property
            // unchanged instead of throwing.
            if (long.TryParse(change.Value?.ToString(), out long val))
                prop.SetValue(model, val);
        }
    }

    private static void HandleInt32<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        if (prop.PropertyType == typeof(int?) && change.Value == null)
        {
            prop.SetValue(model, null);
        }
        else
        {
            // Same rule as the long handler: input that does not parse as an int leaves the
            // current value in place.
            if (int.TryParse(change.Value?.ToString(), out int val))
                prop.SetValue(model, val);
        }
    }

    private static void HandleInt16<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        if (prop.PropertyType == typeof(short?) && change.Value == null)
        {
            prop.SetValue(model, null);
        }
        else
        {
            // Same rule again: input that does not parse as a short, such as 40000, leaves the
            // property untouched.
            if (short.TryParse(change.Value?.ToString(), out short val))
                prop.SetValue(model, val);
        }
    }

    private static void HandleDateTime<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
    {
        var newUtc = new DateTime();
        if (prop.PropertyType == typeof(DateTime?))
        {
            // For DateTime?, unparsable text clears the property rather than throwing.
            if (change.Value == null || !DateTime.TryParse(change.Value.ToString(), out newUtc))
            {
                prop.SetValue(model, null);
                return;
            }
        }
        else
        {
            // For a non-nullable DateTime, null or unparsable text throws; parsing uses the
            // current culture.
            newUtc = DateTime.Parse(change.Value!.ToString()!);
        }

        // Rebuilds the value from its components, dropping sub-second parts and marking it Utc
        // without converting the clock time: a parsed local 14:05:30.750 is stored as 14:05:30
        // Utc.
        prop.SetValue(model,
            new DateTime(newUtc.Year, newUtc.Month, newUtc.Day, newUtc.Hour, newUtc.Minute, newUtc.Second,
                DateTimeKind.Utc));
    }
}
