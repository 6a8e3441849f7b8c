/*
 * Serves the UI language for the current session, taken from the session or, when that is null,
 * from the configured default. It also lists the available languages and returns translation files
 * stored as byte resources keyed by file name and language.
 */
namespace App.SystemManager.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Threading.Tasks;
  using ProtectorNet.Config.Abstract;
  using Microsoft.AspNetCore.Mvc;
  using ProtectorNet.Utilities;

  public class LanguageService : SystemManagerBaseController
  {
    private readonly WebServerOptions _webServerOptions;

    public LanguageService(WebServerOptions webServerOptions)
    {
      _webServerOptions = webServerOptions;
    }

    [HttpGet("/api/Language")]
    public async Task<GetLanguageResponse> GetLanguage()
    {
      var session = await GetSession();
      return new GetLanguageResponse()
      {
        Language = session.Language ?? _webServerOptions.DefaultLanguage
      };
    }

    [HttpGet("/api/Languages")]
    public GetLanguagesResponse GetAvailableLanguages()
    {
      return new GetLanguagesResponse()
      {
        Languages = ProtectorNet.Utilities.LanguageHelper.GetAvailableLanguages().Select(e => new GetLanguagesItem() { Id = e.Key, Name = e.Value })
      };
    }

    [HttpGet("/api/Language/{File}")]
    public async Task<IActionResult> FindLanguageFile([FromRoute] string file)
    {
      var session = await GetSession();
      var lang = session.Language ?? _webServerOptions.DefaultLanguage;

      // Hyphens become underscores to form the resource key. For example, file "common" with
      // language "en-US" gives "common_en_US".
      string key = file + "_" + lang.Replace('-', '_');
      var langRes = Lang.Locales.ResourceManager.GetObject(key);
      // A missing resource (null) and one that is not a byte array both yield 404. Otherwise the
      // bytes are decoded as UTF-8 and returned as JSON text.
      if (!(langRes is byte[] langBytes))
        return new NotFoundResult();

      string str = Encoding.UTF8.GetString(langBytes);
      return new ContentResult() { Content = str, ContentType = "application/json" };
    }
  }

  public class GetLanguageResponse
  {
    public string Language { get; set; }
  }

  public class GetLanguagesResponse
  {
    public IEnumerable<GetLanguagesItem> Languages { get; set; }
  }

  public class GetLanguagesItem
  {
    public string Id { get; set; }
    public string Name { get; set; }
  }
}
