/*
 * Serves language data to the admin UI. It returns the session's selected language, or the
 * configured default when none is set, and the list of available languages with the active one
 * flagged. It also returns raw translation files stored as byte resources in Locales. The two
 * session-based actions get the session from SydeRo, while the file action uses only its
 * route values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ACE.Server;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Attributes;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.AdminActivity;
using System;
using System.ComponentModel.DataAnnotations;
using LinqKit;
using ProtectorNet.DateHelpers;
using MigraDoc.DocumentObjectModel;
using System.Resources;
using ProtectorNet.Utilities;
using ProtectorNet.Lang;
using System.Text;

namespace ProtectorNet.WebServices
{
    [SwaggerNotDocumented]
    public class LanguageController : SydeRo
    {
        /// <summary>
        /// Used here only for its DefaultLanguage, which applies when the session has no language.
        /// </summary>
        private readonly LocalizationOptions _localizationOptions;

        public LanguageController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            LocalizationOptions localizationOptions,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _localizationOptions = localizationOptions;
        }

        /// <summary>
        /// Gets the name of currently selected language
        /// </summary>
        [HttpGet("/api/Language")]
        public async Task<ActionResult<GetActiveLanguageResponse>> Get()
        {
            var session = await GetAdminSession();
            var lang = session.Language;
            if (string.IsNullOrEmpty(lang)) lang = _localizationOptions.DefaultLanguage;
            return Ok(new GetActiveLanguageResponse { Language = lang });
        }

        /// <summary>
        /// Gets a language list with active name
        /// </summary>
        [HttpGet("/api/Languages")]
        public async Task<ActionResult<IEnumerable<LanguageResult>>> GetLanguages()
        {
            var session = await GetAdminSession();
            var lang = session.Language;
            if (string.IsNullOrEmpty(lang)) lang = _localizationOptions.DefaultLanguage;
            // Active is set by exact, case-sensitive key equality, so at most one matching key is
            // flagged. If the session language is not among the keys, every entry is inactive.
            return Ok(LanguageHelper.GetAvailableLanguages().Select(e => new LanguageResult { Id = e.Key, Name = e.Value, Active = e.Key == lang }));
        }
        /// <summary>
        /// Gets any language file by language
        /// </summary>
        [HttpGet("/api/Language/{File}")]
        [HttpGet("/api/Language/{File}/{Language}")]
        public IActionResult Get([FromRoute] GetLanguageFileRequest request)
        {
            var lang = request.Language ?? "en-US";
            // For example, File "common" with Language "de-DE" gives the key "common_de_DE". With
            // no language segment the key is "common_en_US".
            var resourceKey = request.File + "_" + lang.Replace('-', '_');
            var resourceText = Locales.ResourceManager.GetObject(resourceKey);
            // A missing key or a resource that is not a byte array gives null here, which is
            // answered with not found.
            var resourceBytes = resourceText as byte[];
            if (resourceBytes == null) return NotFound();
            var strArray = Encoding.UTF8.GetString(resourceBytes);
            // The bytes are returned as they are, so each resource must already hold JSON text.
            return new ContentResult() { Content = strArray, ContentType = "application/json" };
        }

    }


}
