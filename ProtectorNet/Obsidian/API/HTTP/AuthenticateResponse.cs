/*
 * Holds the token of an authentication reply; it is nullable.
 */
namespace ProtectorNet.Obsidian.API.HTTP;

    public class AuthenticateResponse
    {
        public string? Token { get; set; }
    }
