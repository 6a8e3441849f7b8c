/*
 * Lets a controller action run only when its method carries an HttpGet, HttpDelete, HttpPost or
 * HttpPut attribute, and otherwise answers 404.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ProtectorNet.WebAPI.Middleware;

public class IgnoreRouteActionFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (context.ActionDescriptor is ControllerActionDescriptor methodInfo)
        {
            if (methodInfo.MethodInfo != null)
            {
                var supportedAttributes = new[]
                {
                        typeof(HttpGetAttribute),
                        typeof(HttpDeleteAttribute),
                        typeof(HttpPostAttribute),
                        typeof(HttpPutAttribute)
                    };
                // Inherited attributes are included. The match is on the exact attribute type, so
                // subclasses of these attributes do not qualify.
                if (methodInfo.MethodInfo.GetCustomAttributes(true).Any(a => supportedAttributes.Contains(a.GetType())))
                {
                    await next.Invoke();
                }
                else
                {
                    // Setting Result without calling next short-circuits the action.
                    context.Result = new NotFoundResult();
                    return;
                }
            }
        }
    }
}
