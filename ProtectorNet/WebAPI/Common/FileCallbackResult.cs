/*
 * Streams a file download by handing the response body to a callback that the caller supplies.
 * ExecuteResultAsync builds a private executor from the request's logger factory. The executor
 * first writes the content type and the other file headers, then awaits the callback, which writes
 * straight into the response stream.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common
{
    public class FileCallbackResult : FileResult
    {
        private Func<Stream, ActionContext, Task> _callback;

        /// <summary>
        /// A null callback throws ArgumentNullException at construction rather than later, when the
        /// result executes.
        /// </summary>
        public FileCallbackResult(MediaTypeHeaderValue contentType, Func<Stream, ActionContext, Task> callback)
            : base(contentType?.ToString())
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            _callback = callback;
        }

        public override Task ExecuteResultAsync(ActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var executor = new FileCallbackResultExecutor(
                context.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>());

            return executor.ExecuteAsync(context, this);
        }

        private sealed class FileCallbackResultExecutor : FileResultExecutorBase
        {
            public FileCallbackResultExecutor(ILoggerFactory loggerFactory)
                : base(CreateLogger<FileCallbackResultExecutor>(loggerFactory))
            {
            }

            public Task ExecuteAsync(ActionContext context, FileCallbackResult result)
            {
                // The file length is passed as null because the size is not known until the
                // callback has written everything.
                SetHeadersAndLog(context, result, null, true);
                return result._callback(context.HttpContext.Response.Body, context);
            }
        }
    }
}
