/*
 * Holds a default language name, which is null unless configured.
 */
namespace ProtectorNet.Config.Abstract
{
    public class LocalizationOptions
    {
        public string DefaultLanguage { get; set; }
    }
}
