/*
 * Returns a linked server id and a refresh token.
 */
namespace ProtectorNet.Obsidian.API.HTTP;

   public class ServerLinkResponse
   {
      public int Id { get; set; }
      public string RefreshToken { get; set; }
   }
