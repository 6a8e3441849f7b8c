/*
 * Describes a server link request: a link key, OEM partner, software type and version, a
 * multi-tenant flag, an encrypted identifier and one TenantRequest per tenant.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;


namespace ProtectorNet.Obsidian.API.HTTP;

   public class ServerLinkRequest
   {
      public string LinkKey { get; set; } = default!;
      public OEMPartner OEMPartner { get; set; } = default!;
      public string SoftwareType { get; set; } = default!;
      public string SoftwareVersion { get; set; } = default!;
      public bool MultiTenant { get; set; }
      public string EncryptedIdentifier { get; set; } = default!;
      public List<TenantRequest> Tenants { get; set; } = default!;
   }

   /// <summary>
   /// Each tenant has an id, a name and an SKey; its account number, ADKey and RKey are nullable
   /// and may be absent.
   /// </summary>
   public class TenantRequest
   {
      public Guid TenantId { get; set; }
      public long? AccountNumber { get; set; }
      public string Name { get; set; } = default!;
      public string SKey { get; set; } = default!;
      /// <summary>
      /// Assa Abloy Access Device Key
      /// </summary>
      public string? ADKey { get; set; }
      public string? RKey { get; set; }
   }
