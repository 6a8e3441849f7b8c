/*
 * Pairs a property selector with an async validation delegate, which Bind runs on a changed
 * property before setting its value; instances come only from Create because the constructor is
 * private.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.ModelBinder;

public class ModelBinderCustomCheck<T, CT> where CT : DbContext
{
    private ModelBinderCustomCheck()
    {
    }

    public Expression<Func<T, object>> Property { get; set; } = null!;

    public ValidCheck ValidityCheck { get; set; } = null!;

    public static ModelBinderCustomCheck<T, CT> Create(
        Expression<Func<T, object>> property,
        ValidCheck validityCheck)
    {
        return new ModelBinderCustomCheck<T, CT>
        {
            Property = property,
            ValidityCheck = validityCheck,
        };
    }

    /// <summary>
    /// Receives the context, the model, the matched property and the raw value; any result other
    /// than ValidationResult.Success aborts the bind.
    /// </summary>
    public delegate Task<ValidationResult> ValidCheck(CT context, T record, PropertyInfo property, object? value);
}
