/*
 * Flags for e-mail sending; both are false when left unset.
 */
namespace ProtectorNet.Config.Abstract
{
    public class EmailOptions
    {
        public bool DebugLog { get; set; }
        public bool IgnoreSSLValidation { get; set; }
    }
}
