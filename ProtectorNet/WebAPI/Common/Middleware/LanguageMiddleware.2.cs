using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Utilities;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common.Middleware
{
    /// <summary>
    /// Initial middleware where we are going to set the languag for the user
    /// </summary>
    public class LanguageMiddleware
    {
        private readonly ILogger<LanguageMiddleware> _logger;
        private readonly WebServerOptions _webServerConfig;
        private readonly RequestDelegate _requestDelegate;
        public LanguageMiddleware(WebServerOptions webServerConfig, ILogger<LanguageMiddleware> logger, RequestDelegate next)
        {
            _webServerConfig = webServerConfig;
            _logger = logger;
            _requestDelegate = next;
        }

        /// <summary>
        /// Checks claim of "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/locality" for locality and sets threadlanguage
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {
            // The locality claim overrides the configured default language for this request.
            var lang = context.User.GetClaimString("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/locality")
                ?? _webServerConfig.DefaultLanguage;

            // An invalid culture name falls back to en-US so the request still proceeds.
            try
            {
                LanguageHelper.SetThreadLanguage(lang);
            }
            catch (Exception)
            {
                LanguageHelper.SetThreadLanguage("en-US");
            }


            await _requestDelegate.Invoke(context);
        }
    }
}
