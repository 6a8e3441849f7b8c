using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common.Middleware
{
    /// <summary>
    /// Simple Global Exception Handler
    /// </summary>
    public class ExceptionMiddleware
    {
        private readonly ILogger<ExceptionMiddleware> _logger;
        private readonly RequestDelegate _requestDelegate;
        public ExceptionMiddleware(ILogger<ExceptionMiddleware> logger, RequestDelegate next)
        {
            _logger = logger;
            _requestDelegate = next;
        }

        /// <summary>
        /// Logs any unhandled exception with its stacktrace and writes an error response whose code is the exception type name and whose message is the exception message
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {
            // Every unhandled exception gets status 400, not 500, and the body exposes the
            // exception type name and message.
            try
            {
                await _requestDelegate.Invoke(context);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                // Logs the inner exception when one exists, so the outer wrapper's own stack is
                // not logged.
                _logger.LogError(ex.InnerException ?? ex, "Unhandled Exception");
                _logger.LogError(ex.InnerException?.StackTrace ?? ex.StackTrace);
                var response = new APIErrorResponse<APIErrorBody<string, string, System.Collections.Generic.List<object>>>(new APIErrorBody<string, string, System.Collections.Generic.List<object>>(ex.GetType().Name, ex.Message, new System.Collections.Generic.List<object>()));
                // The body is written without setting a content type, and writing fails if the
                // reply has already begun.
                await context.Response.WriteAsync(JsonConvert.SerializeObject(response));
            }
        }
    }
}
