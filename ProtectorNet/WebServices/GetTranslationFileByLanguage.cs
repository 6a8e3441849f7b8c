/*
 * Route-bound request for a translation file, whose File and Language values are combined into a
 * resource key, plus a status-and-text response shape.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices
{
    public class GetLanguageFileRequest
    {
        /// <summary>
        /// Language Controller Gets File
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Language Controller Gets Language if not provided defaults to 'en-US'
        /// </summary>
        public string Language { get; set; }
    }

    public class GetLanguageFileResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string Result { get; set; }
    }
}
