/*
 * Carries a license key string for a tenant, tagged with its LicenseKeyType.
 */
using System;


namespace ProtectorNet.Obsidian.API.SignalR;

   public class UpdateLicense
   {
      public Guid TenantId { get; set; }
      public LicenseKeyType LicenseType { get; set; }
      public string LicenseKey { get; set; } = default!;
   }
