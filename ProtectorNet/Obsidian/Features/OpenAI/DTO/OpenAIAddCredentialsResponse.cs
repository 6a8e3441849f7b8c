/*
 * The answer to a credential add: the user it went to and the credential, or the error in ResponseStatus.
 */
namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class OpenAIAddCredentialsResponse
   {
      public int UserId { get; set; }
      public CredentialInfo? Credential { get; set; }
      public ResponseStatus? ResponseStatus { get; set; }
   }
