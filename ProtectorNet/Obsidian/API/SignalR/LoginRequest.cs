/*
 * Carries a linked server id, a salt, a hash, the software version and the OEM partner.
 */
using ProtectorNet.CommonActors;


namespace ProtectorNet.Obsidian.API.SignalR;

   public class LoginRequest
   {
      public int LinkedServerId { get; set; }
      public string Salt { get; set; } = default!;
      public string Hash { get; set; } = default!;
      public string Version { get; set; } = default!;
      public OEMPartner OEM { get; set; } 
   }
