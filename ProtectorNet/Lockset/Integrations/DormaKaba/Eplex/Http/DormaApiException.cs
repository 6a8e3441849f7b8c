/*
 * An answer of the vendor's cloud that is not a success: its status code in the message, and the
 * vendor's own text (or the status line when it sent none) as the Description shown to operators.
 */
using System.Net;
using System.Net.Http;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;

public sealed class DormaApiException : HttpRequestException
{
    public string Description { get; }

    public DormaApiException(string message, HttpStatusCode statusCode, string description)
        : base(message, null, statusCode)
    {
        Description = description;
    }
}
