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

        [Fact]
        public void EnglishIsTheAvailableLanguage()
        {
            var languages = LanguageHelper.GetAvailableLanguages();

            Assert.Equal("English", languages["en-US"]);
            Assert.True(LanguageHelper.IsValidLanguage("en-US"));
        }
    }
}
