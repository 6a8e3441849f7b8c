/*
 * A stream token together with how many seconds it stays valid.
 */
namespace ProtectorNet.Cameras.Common
{
    public class StreamCredential
    {
        public string Token { get; set; }
        public int ExpiresInS { get; set; }
    }
}
