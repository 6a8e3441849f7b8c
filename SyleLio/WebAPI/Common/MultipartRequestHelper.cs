/*
 * Helpers that read multipart uploads from request headers. They extract and check the boundary,
 * recognize a multipart content type, and tell plain form fields apart from file parts by their
 * Content-Disposition.
 */
using System;
using Microsoft.Net.Http.Headers;

namespace ProtectorNet.WebAPI.Common;


public static class MultipartRequestHelper
{
    // Content-Type: multipart/form-data; boundary="----WebKitFormBoundarymx2fSWqWSd0OxQqq"

    // The spec at https://tools.ietf.org/html/rfc2046#section-5.1 states that 70 characters is a reasonable limit.

    public static string GetBoundary (MediaTypeHeaderValue contentType, long lengthLimit)
    {
        // Strips the quotes around the boundary parameter, so "\"abc\"" with a limit of 70 yields
        // abc. A missing or blank boundary, or one longer than lengthLimit, throws
        // InvalidDataException.
        var boundary = HeaderUtilities.RemoveQuotes(contentType.Boundary).Value;

        if (string.IsNullOrWhiteSpace(boundary))
        {
            throw new System.IO.InvalidDataException("Missing content-type boundary.");
        }

        if (boundary.Length > lengthLimit)
        {
            throw new System.IO.InvalidDataException(
                $"Multipart boundary length limit {lengthLimit} exceeded.");
        }

        return boundary;
    }

    public static bool IsMultipartContentType(string contentType)
    {
        // Matches "multipart/" anywhere in the header, ignoring case, so "Multipart/form-data"
        // qualifies; null or empty text gives false.
        return !string.IsNullOrEmpty(contentType)
               && contentType.IndexOf("multipart/", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// A form-data part with neither filename nor filename* is a plain field.
    /// HasFileContentDisposition below is true for every other form-data part, so any non-null
    /// form-data disposition satisfies exactly one of the two.
    /// </summary>
    public static bool HasFormDataContentDisposition(ContentDispositionHeaderValue contentDisposition)
    {
        // Content-Disposition: form-data; name="key";

        return contentDisposition != null
               && contentDisposition.DispositionType.Equals("form-data")
               && string.IsNullOrEmpty(contentDisposition.FileName.Value)
               && string.IsNullOrEmpty(contentDisposition.FileNameStar.Value);
    }

    public static bool HasFileContentDisposition(ContentDispositionHeaderValue contentDisposition)
    {
        // Content-Disposition: form-data; name="myfile1"; filename="Misc 002.jpg"

        return contentDisposition != null
               && contentDisposition.DispositionType.Equals("form-data")
               && (!string.IsNullOrEmpty(contentDisposition.FileName.Value)
                   || !string.IsNullOrEmpty(contentDisposition.FileNameStar.Value));
    }
}
