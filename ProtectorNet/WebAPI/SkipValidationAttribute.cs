using Microsoft.AspNetCore.Mvc.Filters;

namespace ProtectorNet.WebAPI;

/// <summary>
/// This attribute will clear out and skip any initial validation
/// </summary>
public class SkipValidationAttribute : ActionFilterAttribute
{
    public SkipValidationAttribute()
    {
        // This filter is executed first
        Order = -2001;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // Clear ModelState is used to skip all validation
        context.ModelState.Clear();

        base.OnActionExecuting(context);
    }
}
