/*
 * The answer to a user add (POST /api/Users): the new user's id, 0 with the error in ResponseStatus.
 */
namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class OpenAIAddUsersResponse
   {
      public int Id { get; set; }
      public ResponseStatus? ResponseStatus { get; set; }
   }
