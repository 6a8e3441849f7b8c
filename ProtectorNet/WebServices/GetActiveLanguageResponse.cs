/*
 * Response body holding a status and the active language identifier.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices
{
    public class GetActiveLanguageResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string Language { get; set; }
    }
}
