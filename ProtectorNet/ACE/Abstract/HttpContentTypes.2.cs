/*
 * Content kinds for HTTP bodies; Any is the default value, zero.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum HttpContentTypes
    {
        Any,
        String,
        XML,
        JSON,
        File
    }
}
