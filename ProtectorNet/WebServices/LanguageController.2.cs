/*
 * Serves localization data over HTTP. The two session-based endpoints await GetAdminSession and
 * use its Language, or the configured DefaultLanguage when that is empty. One reports that
 * language and the other marks it in the list of available languages. The file endpoint does not
 * read the session. It builds a resource name from the file and the language, reads it from the
 * Locales resource manager, and returns the bytes decoded as UTF-8 with a JSON content type, or
 * 404.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;
using ProtectorNet.WebAPI;

namespace ProtectorNet.WebServices
{
    [ServiceDescription("Language Service")]
    [SwaggerNotDocumented]
    public class LanguageController : SydeRo
    {
        /// <summary>
        /// Supplies DefaultLanguage whenever the session language is null or empty.
        /// </summary>
        readonly LocalizationOptions _localizationOptions;
        public LanguageController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, LocalizationOptions localizationOptions, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
             : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _localizationOptions = localizationOptions;
        }

        [HttpGet("/api/Language")]
        public async Task<ActionResult<GetActiveLanguageResponse>> Get()
        {
            HCCustomSession session = await GetAdminSession();
            var language = session.Language;

            if (string.IsNullOrEmpty(language))
                language = _localizationOptions.DefaultLanguage;

            return new OkObjectResult(new GetActiveLanguageResponse { Language = language });
        }

        [HttpGet("/api/Languages")]
        public async Task<ActionResult<IEnumerable<LanguageResult>>> GetLanguages()
        {
            HCCustomSession session = await GetAdminSession();
            var language = session.Language;

            if (string.IsNullOrEmpty(language))
                language = _localizationOptions.DefaultLanguage;
            
            // String == is ordinal and case-sensitive, so a session value of "en-us" would leave
            // an "en-US" entry inactive.
            return new OkObjectResult(LanguageHelper.GetAvailableLanguages().Select(e => new LanguageResult()
            {
                Id = e.Key,
                Name = e.Value,
                Active = e.Key == language
            }));
        }

        [HttpGet("/api/Language/{File}")]
        [HttpGet("/api/Language/{File}/{Language}")]
        public IActionResult Get([FromRoute] GetLanguageFileRequest request)
        {
            // When the route has no language segment, this uses a fixed "en-US" and ignores both
            // the session and the configured default.
            string language = request.Language ?? "en-US";
            // For example, File "admin" with Language "fr-FR" gives "admin_fr_FR". Only hyphens in
            // the language are replaced, not those in the file name.
            string name = request.File + "_" + language.Replace('-', '_');

            object o = global::ProtectorNet.Lang.Locales.ResourceManager.GetObject(name);
            // A missing resource (null) and a resource that is not a byte array both give 404.
            if (!(o is byte[])) return NotFound();

            var encoding = new UTF8Encoding();
            string result = encoding.GetString(o as byte[]);

            // The decoded text is returned unchanged with no check that it is valid JSON.
            return new ContentResult { Content = result, ContentType = "application/json" };
        }
    }
}
