/*
 * Wraps the rest of the request pipeline and turns any exception escaping it into a 400 reply with
 * a JSON body holding a ResponseStatus object. Validation failures list each failed rule with its
 * field name. Any other exception reports its type name and message with an empty error list. Both
 * paths log the inner exception when there is one, otherwise the exception itself, and then end
 * the request without rethrowing.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common.Middleware
{
    public class ExceptionMiddleware
    {
        private readonly ILogger<ExceptionMiddleware> _logger;
        private readonly RequestDelegate _requestDelegate;

        public ExceptionMiddleware(ILogger<ExceptionMiddleware> logger, RequestDelegate next)
        {
            _logger = logger;
            _requestDelegate = next;
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                await _requestDelegate(context);
            }
            catch (ValidationErrorException valEx)
            {
                context.Response.StatusCode = 400;
                _logger.LogError(valEx.InnerException ?? valEx, valEx.InnerException?.Message ?? valEx.Message);
                _logger.LogError(valEx.InnerException?.StackTrace ?? valEx.StackTrace);
                // Message is the first validation message, or null when there are none; each
                // entry's field name is its first member name.
                var response = new { ResponseStatus = new { ErrorCode = "valError", Message = valEx.ValidationResults.Select(a => a.ErrorMessage).FirstOrDefault(), Errors = valEx.ValidationResults.Select(a => new { ErrorCode = "valError", FieldName = a.MemberNames.FirstOrDefault(), Message = a.ErrorMessage }) } };
                await context.Response.WriteAsync(JsonConvert.SerializeObject(response));
                return;
            }
            catch (Exception exp)
            {
                context.Response.StatusCode = 400;
                _logger.LogError(exp.InnerException ?? exp, exp.InnerException?.Message ?? exp.Message);
                _logger.LogError(exp.InnerException?.StackTrace ?? exp.StackTrace);
                var response = new
                {
                    ResponseStatus = new
                    {
                        ErrorCode = exp.GetType().Name,
                        Message = exp.Message,
                        Errors = new System.Collections.Generic.List<object>()
                    }
                };
                await context.Response.WriteAsync(JsonConvert.SerializeObject(response));
                return;
            }
        }
    }
}
