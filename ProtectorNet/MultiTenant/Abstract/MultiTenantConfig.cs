/*
 * Concrete TenantConfig with no additions, whose three lists all start empty.
 */
namespace ProtectorNet.MultiTenant.Abstract
{
    using CommonActors;

    public class MultiTenantConfig : TenantConfig
    {
        public MultiTenantConfig() { }
    }
}
