/*
 * Holds the default language, null when none is set.
 */
namespace ProtectorNet.Config.Abstract
{
    public class LocalizationOptions
    {
        public string? DefaultLanguage { get; set; }
    }
}
