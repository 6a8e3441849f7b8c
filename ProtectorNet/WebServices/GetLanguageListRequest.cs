/*
 * Empty request type for listing languages; it carries no parameters.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace ProtectorNet.WebServices
{
    public class GetLanguageListRequest
    {
        public GetLanguageListRequest()
        {
        }
    }
}
