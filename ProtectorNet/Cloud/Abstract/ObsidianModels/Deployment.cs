/*
 * Base deployment record that LocalDeployment and ObsidianHostedDeployment extend. It links a
 * contact, an address and a company to the deployment and keeps optional links to a payment
 * address, an administrator and an Odyssey client. It also records creation, update and
 * soft-deletion times.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Deployment
    {
        public virtual int Id { get; set; }

        public string Name { get; private set; }

        public DeploymentType Type { get; private set; }

        public string Description { get; private set; }

        public bool Multicard { get; set; }

        public bool Demo { get; private set; }

        public string CardNumber { get; private set; }

        public string PaymentReference { get; private set; }

        public DateTime? PaymentExpiry { get; private set; }

        public int? PaymentAddressId { get; private set; }

        /// <summary>
        /// Each ForeignKey attribute names the navigation property its id backs. ContactId,
        /// AddressId and CompanyId are non-nullable ints, so every deployment must reference a
        /// contact, an address and a company. The nullable payment address, administrator and
        /// Odyssey client ids make those links optional.
        /// </summary>
        [ForeignKey("Contact")]
        public int ContactId { get; private set; }
        public virtual Contact Contact { get; set; }

        [ForeignKey("Address")]
        public int AddressId { get; private set; }
        public virtual Address Address { get; set; }

        [ForeignKey("Company")]
        public int CompanyId { get; private set; }
        public virtual Company Company { get; set; }

        public int? AdministratorId { get; set; }

        public DateTime CreatedOn { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Set to the UTC time at construction and settable only inside this class.
        /// </summary>
        public DateTime UpdatedOn { get; private set; } = DateTime.UtcNow;

        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Computed rather than stored: a deployment counts as deleted exactly when DeletedOn has a
        /// value.
        /// </summary>
        public bool Deleted => DeletedOn.HasValue;

        public int? OdysseyClientId { get; set; }

        public virtual OdysseyClient OdysseyClient { get; set; }

        public string OdysseyTenantId { get; set; }
    }
}
