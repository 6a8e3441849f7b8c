/*
 * Describes a user to add: names, security level, partitions, access groups, master and supervisor
 * flags, email, source and named custom field values held as UserCustomFieldValue pairs.
 */
using ProtectorNet.CommonActors;
using System.Collections.Generic;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class OpenAIAddUser
   {
      /// <summary>
      /// Property initialisers run before this body, so CustomFields ends as an empty list despite
      /// its default!, AccessGroups is empty, UserSource is Local, and Partitions, which the body
      /// skips, stays null.
      /// </summary>
      public OpenAIAddUser()
      {
         AccessGroups = new List<int>();
         CustomFields = new List<UserCustomFieldValue>();
         UserSource = ObjectSource.Local;
      }
      public string FirstName { get; set; } = default!;
      public string? LastName { get; set; }
      public int SecurityLevelId { get; set; }
      public List<int> Partitions { get; set; } = default!;
      public List<int> AccessGroups { get; set; }
      public bool IsMaster { get; set; }
      public bool IsSupervisor { get; set; }
      public string EmailAddress { get; set; } = default!;
      public ObjectSource UserSource { get; set; }
      public List<UserCustomFieldValue> CustomFields { get; set; } = default!;
   }
   public class UserCustomFieldValue
   {
      public string Name { get; set; } = default!;
      public string Value { get; set; } = default!;
   }
