using ProtectorNet.Licensing;
using System;
using System.Collections.Generic;

namespace App.SystemManager.Controllers
{
    /// <summary>
    /// Summary of a tenant: its customer's account number and licence, and its backup schedule text.
    /// </summary>
    public class TenantInfo
    {
        public int AccountNumber { get; set; }
        public DateTime LicenseExpiry { get; set; }
        public string Package { get; set; }
        public string BackupSchedule { get; set; }
    }

    public class TenantLicense
    {
        public int AccountNumber { get; set; }
        public DateTime ExpiryDate { get; set; }
        public FeatureSelection Package { get; set; }
        public LicenseStatus Status { get; set; }
        public FeatureSelection MinimumPackage { get; set; }
    }

    /// <summary>
    /// A new tenant: its name, database, the endpoints (host names) its requests come by, and the
    /// panels and alarm integrations it owns.
    /// </summary>
    public class AddTenant
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }
        public List<string> EndPoints { get; set; }
        public List<string> PanelMACs { get; set; }
        public List<string> RENBELIXIntgIds { get; set; }
    }

    public class UpdateTenant : AddTenant
    {
        public bool Enabled { get; set; }
    }

    public class GenerateTenantRequestKey
    {
        public long AccountNumber { get; set; }
    }

    public class GetTenantRequestKeyResponse
    {
        public string RequestKey { get; set; }
    }

    public class UpdateTenantLicense
    {
        public string ResponseKey { get; set; }
    }

    /// <summary>
    /// The link key of the cloud account this server is linked to (the web server's single-tenant
    /// ObsidianLinkService takes the same body).
    /// </summary>
    public class LinkServerRequest
    {
        public string LinkKey { get; set; }
    }

    /// <summary>
    /// A local tenant to register with the linked cloud server.
    /// </summary>
    public class LinkTenantRequest
    {
        public Guid TenantId { get; set; }
    }
}
