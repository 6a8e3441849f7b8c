/*
 * Describes one access credential: its name and type, card number, PIN and site code, visitor-pass
 * settings, disabled and enrolled state, source, vendor credential ids and the last grant and
 * swipe times. Most properties carry a Description attribute whose text can be read through
 * System.ComponentModel reflection.
 */
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class CredentialInfo
   {
      [Description("Credential Name")]
      public string Name { get; set; } = default!;
      [Description("Type of credential")]
      public CredentialType Type { get; set; } = default!;
      [Description("Visitor Pass")]
      public bool VisitorPass { get; set; }
      [Description("Visitor Pass Max Duration")]
      public float? VisitorPassMaxDuration { get; set; }
      [Description("Credential Card Number")]
      public uint CardNumber { get; set; }
      [Description("Credential Pin Number")]
      public int PinNumber { get; set; }
      [Description("Credential Site Code")]
      public int SiteCode { get; set; }
      [Description("Is this credential disabled")]
      public bool Disabled { get; set; }
      [Description("Unique Credential Id")] 
      public int Id { get; set; }
      
      /// <summary>
      /// Enrolled, CardType, CardSource, CredentialAction's neighbours TorneTraCredential and
      /// KabaCredentialId, and the two timestamps have no Description, so reflection over that
      /// attribute finds nothing for them.
      /// </summary>
      public bool Enrolled { get; set; }
      public int CardType { get; set; }
      public ObjectSource CardSource { get; set; }
      [Description("Credential Action for Assa Abloy Lockset")]
      public int CredentialAction { get; set; }
      public string? TorneTraCredential { get; set; }
      public string? KabaCredentialId { get; set; }
      
      /// <summary>
      /// Both times are nullable, so a credential can carry no recorded time.
      /// </summary>
      public DateTime? LastAccessGranted { get; set; }
      public DateTime? LastCardSwiped  { get; set; }

   }
