namespace ProtectorNet.MultiTenant.Deployed
{
    /// <summary>
    /// The multi-tenant settings of a program, bound from the root of its configuration. With
    /// MultiTenantMode off there is one tenant, on the connection string MainDatabaseContext; with
    /// it on, the tenants are kept in the JSON file TenantsFile.
    /// </summary>
    public class SSPMultiTenantSettings
    {
        public bool MultiTenantMode { get; set; }
        public string TenantsFile { get; set; } = "tenants.json";
    }
}
