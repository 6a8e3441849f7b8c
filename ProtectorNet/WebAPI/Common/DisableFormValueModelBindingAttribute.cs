/*
 * Resource filter, usable on a controller or an action, that removes the form and jQuery form
 * value providers before model binding runs, so binding never reads the request as form data.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace ProtectorNet.WebAPI.Common
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method)]
    public class DisableFormValueModelBindingAttribute : System.Attribute, IResourceFilter
    {
        public void OnResourceExecuting(ResourceExecutingContext context)
        {
            var factories = context.ValueProviderFactories;
            factories.RemoveType<Microsoft.AspNetCore.Mvc.ModelBinding.FormValueProviderFactory>();
            factories.RemoveType<Microsoft.AspNetCore.Mvc.ModelBinding.JQueryFormValueProviderFactory>();
        }

        /// <summary>
        /// Nothing needs undoing after the action has run.
        /// </summary>
        public void OnResourceExecuted(ResourceExecutedContext context)
        {
        }
    }
}
