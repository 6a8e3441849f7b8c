/*
 * Action filter that lets a controller action run only when its method carries one of the four
 * HTTP method attributes listed in the filter; any other controller action is short-circuited with
 * a Not Found result.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;



namespace ProtectorNet.WebAPI.Middleware;

public class IgnoreRouteActionFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var controllerActionDescriptor = context.ActionDescriptor as ControllerActionDescriptor;

        if (controllerActionDescriptor != null && controllerActionDescriptor.MethodInfo != null)
        {
            Type[] supportedAttributes = new Type[]
            {
                typeof(HttpGetAttribute),
                typeof(HttpDeleteAttribute),
                typeof(HttpPostAttribute),
                typeof(HttpPutAttribute)
            };

            // Matching uses each attribute's exact type, so other verb attributes such as
            // HttpPatch do not count.
            if (controllerActionDescriptor.MethodInfo.GetCustomAttributes(inherit: true)
                .Any(a => supportedAttributes.Contains(a.GetType())))
            {
                await next();
            }
            else
            {
                context.Result = new NotFoundResult();
            }
        }
    }
}
