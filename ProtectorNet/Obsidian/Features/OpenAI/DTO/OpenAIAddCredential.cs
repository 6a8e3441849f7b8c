/*
 * A credential the assistant adds to a user (POST /api/Users/{id}/Credentials): its type, and the site code, card
 * number and PIN that type takes.
 */
using ProtectorNet.CommonActors;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class OpenAIAddCredential
   {
      public CredentialType credentialType { get; set; }
      public int SiteCode { get; set; }
      public uint CardNumber { get; set; }
      public int PinNumber { get; set; }
   }
