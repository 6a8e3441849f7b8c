/*
 * HTTP content kinds; Any is 0 and so the default value.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum HttpContentTypes
    {
        Any,
        String,
        XML,
        JSON,
        File,
        Form
    }
}
