/*
 * Request and response shapes for the language endpoints: listing languages, reporting the active
 * language and fetching one language file.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;
using Swashbuckle.AspNetCore.Annotations;

namespace ProtectorNet.WebServices
{
    public class GetLanguageListResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Getter-only and initialized empty, so it is never null and callers add entries instead
        /// of replacing it.
        /// </summary>
        public List<LanguageResult> Language { get; } = new();

        public GetLanguageListResponse()
        {
        }
    }

    public class LanguageResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// In LanguageController this is true only when Id exactly equals the session language or
        /// the configured default.
        /// </summary>
        public bool Active { get; set; }
    }

    public class GetActiveLanguageResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string Language { get; set; }
    }

    public class GetLanguageFileRequest
    {
        public string File { get; set; }
        /// <summary>
        /// Optional; when it is null, the controller uses "en-US".
        /// </summary>
        public string Language { get; set; }
    }

    public class GetLanguageFileResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string Result { get; set; }
    }
}
