/*
 * Sets the language for the current request before passing it on, so later handlers see it. The
 * language comes from the user's Locality claim, or from the configured default when that lookup
 * yields null.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Utilities;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common.Middleware
{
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

        public async Task Invoke(HttpContext context)
        {
            var lang = context.User.GetClaimString(System.Security.Claims.ClaimTypes.Locality) ?? _webServerConfig.DefaultLanguage;
            try
            {
                LanguageHelper.SetThreadLanguage(lang);
            }
            catch (Exception)
            {
                LanguageHelper.SetThreadLanguage("en-US");
            }
            await _requestDelegate(context);
        }
    }
}
