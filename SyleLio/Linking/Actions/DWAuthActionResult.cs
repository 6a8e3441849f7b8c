/*
 * Holds the token and realm that DWAuthAction returns on success.
 */
namespace ProtectorNet.Linking.Actions
{
    public class DWAuthActionResult : ACE.Abstract.IActionResult
    {
        public string AuthToken { get; set; }
        public string Realm { get; set; }
    }
}
