/*
 * Stores a person's contact details and email subscription flags, with optional links to a company
 * and a deployment.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Contact
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public string EmailAddress { get; private set; }
        public EmailSubscriptionFlags EmailSubscriptions { get; private set; }
        public string PhoneNumber { get; private set; }
        /// <summary>
        /// Both CompanyId and DeploymentId are nullable, so a contact may belong to a company, a
        /// deployment, both or neither. Only Deployment has a public setter.
        /// </summary>
        public int? CompanyId { get; private set; }
        public Company Company { get; private set; }
        public int? DeploymentId { get; private set; }
        public Deployment Deployment { get; set; }
    }
}
