using System.Reflection;
using ProtectorNet.Lang;
using ProtectorNet.Utilities;

namespace Backend.Tests.Lang
{
    /// <summary>
    /// The Lang designers read their texts from resources embedded under the names they ask for;
    /// a resource under another name leaves every text of the product missing.
    /// </summary>
    public class LangResourceTests
    {
        [Fact]
        public void DesignerPropertyReadsItsEnglishText()
        {
            Assert.Equal("Card and pin", Enums.DoorTimeZoneMode_CardAndPin);
        }

        /// <summary>
        /// Every text property of the library's and the System Manager's designers finds its key in
        /// the .resx written for it (a key written under another name gives null). The System
        /// Manager account's user and password are in no .resx: nothing reads them.
        /// </summary>
        [Fact]
        public void EveryDesignerTextIsFound()
        {
            var missing = new[] { (typeof(WardenResource).Assembly, "ProtectorNet.Lang"), (typeof(App.SystemManager.Lang.SysManager).Assembly, "App.SystemManager.Lang") }
                .SelectMany(a => a.Item1.GetTypes().Where(t => t.Namespace == a.Item2 && t.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.Static) != null))
                .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
                .Where(p => p.Name is not ("SysManagerUser" or "SysManagerPassword") && p.GetValue(null) == null)
                .Select(p => $"{p.DeclaringType.FullName}.{p.Name}");

            Assert.Empty(missing);
        }

        [Fact]
        public void EnglishIsTheAvailableLanguage()
        {
            var languages = LanguageHelper.GetAvailableLanguages();

            Assert.Equal("English", languages["en-US"]);
            Assert.True(LanguageHelper.IsValidLanguage("en-US"));
        }
    }
}
