/*
 * Builds a lazily filled, process-wide map of supported language codes to display names from the
 * Languages resource set. It then checks codes against that map and applies a valid one to the
 * current thread's culture.
 */
using ProtectorNet.Lang;
using System.Collections;
using System.Globalization;
using System.Resources;

namespace ProtectorNet.Utilities {

  public static class LanguageHelper {

    public static bool IsValidLanguage(string language) {

      if (string.IsNullOrEmpty(language))
        return false;

      lock (_lock) {
        if (languages.Count == 0)
          GetAvailableLanguages();

        return languages.Keys.Contains(language);
      }
    }

    public static Dictionary<string, string> GetAvailableLanguages() {
      lock (_lock) {
        if (languages.Count > 0)
          return languages;

        var resourceSet = Languages.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);

        foreach (DictionaryEntry entry in resourceSet) {
          // Underscores in resource keys become hyphens, so "en_US" is stored as "en-US"; if two
          // keys convert to the same code, the first entry is kept.
          if (!languages.ContainsKey(entry.Key.ToString().Replace('_', '-')))
            languages.Add(entry.Key.ToString().Replace('_', '-'), entry.Value.ToString());
        }

        return languages;
      }
    }

    public static void SetThreadLanguage(string language) {
      if (!IsValidLanguage(language))
        throw new ArgumentException($"Language {language} is unsupported");

      // Both the formatting culture and the resource lookup culture change, and only for the
      // calling thread's context.
      var  newCulture = new CultureInfo(language);
      CultureInfo.CurrentCulture = newCulture;
      CultureInfo.CurrentUICulture = newCulture;
    }

    private static object _lock = new object();
    private static readonly Dictionary<string, string> languages = new Dictionary<string, string>();
  }
}
