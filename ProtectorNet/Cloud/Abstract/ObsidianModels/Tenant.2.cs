/*
 * Stores a tenant's subdomain, connection string, user count and activation state. It can be
 * linked to a deployment and can be soft-deleted.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Tenant
    {
        public virtual int Id { get; set; }

        /// <summary>
        /// Each new instance gets its own random Guid, which is separate from the integer Id.
        /// </summary>
        public Guid TenantId { get; set; } = Guid.NewGuid();

        public string Subdomain { get; set; }
        public string ConnectionString { get; set; }

        public int NumOfUsers { get; set; }

        public bool Activated { get; set; }

        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// True exactly when DeletedOn has a value.
        /// </summary>
        public bool Deleted => DeletedOn.HasValue;

        public int? DeploymentId { get; set; }
        public Deployment Deployment { get; set; }
    }
}
