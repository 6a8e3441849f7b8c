/*
 * HTTP authentication schemes; None is 0 and so the default.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum HttpAuthType
    {
        None,
        Basic,
        Digest,
        Bearer
    }

}
