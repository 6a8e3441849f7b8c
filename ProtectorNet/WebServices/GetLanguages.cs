/*
 * Request and response shapes for the language list. LanguageResult is the per-language entry that
 * GetLanguages returns.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices
{
    public class GetLanguageListRequest
    {
    }

    public class GetLanguageListResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// The list has no setter and starts empty, so it is never null.
        /// </summary>
        public List<LanguageResult> Language { get; } = new List<LanguageResult>();
    }

    public class LanguageResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
