/*
 * Entity classes for deployments and the records they point to: contact, company, address with
 * state and country, courier and client link, plus shared enums. Deployment holds foreign key ids
 * next to nullable navigation properties, paired by ForeignKey attributes where given. Many
 * setters are private, so code outside each class can read those values but not assign them.
 * Deployment and Company record deletion as a nullable DeletedOn timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;


namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{

    /// <summary>
    /// Base for ObsidianHostedDeployment and LocalDeployment, which add their own fields; Id is
    /// virtual so a subclass may override it.
    /// </summary>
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

        public bool ACECardPaid { get; private set; }

        public bool UserCardPaid { get; private set; }

        /// <summary>
        /// The key is a non-nullable int while Contact is nullable, so a deployment always has a
        /// ContactId value (0 if never set) even when Contact is null.
        /// </summary>
        [ForeignKey("Contact")]
        public int ContactId { get; private set; }

        public virtual Contact? Contact { get; set; }

        [ForeignKey("Address")]
        public int AddressId { get; private set; }

        public virtual Address? Address { get; set; }

        [ForeignKey("Company")]
        public int CompanyId { get; private set; }

        public virtual Company? Company { get; set; }

        public int? AdministratorId { get; set; }

        /// <summary>
        /// Both timestamps take DateTime.UtcNow when the object is built; UpdatedOn has a private
        /// setter, so code outside the class can't move it forward.
        /// </summary>
        public DateTime CreatedOn { get; set; } = DateTime.UtcNow;

        public DateTime UpdatedOn { get; private set; } = DateTime.UtcNow;

        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Computed from DeletedOn and has no setter: setting DeletedOn to any time marks the
        /// deployment deleted, and setting it back to null clears that.
        /// </summary>
        public bool Deleted => DeletedOn != null;

        public int? OdysseyClientId { get; set; }

        public virtual OdysseyClient? OdysseyClient { get; set; }

        public string? OdysseyTenantId { get; set; }

    }

    /// <summary>
    /// A contact may belong to a company, a deployment, both or neither, since both ids are
    /// nullable.
    /// </summary>
    public class Contact
    {

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string EmailAddress { get; private set; }

        /// <summary>
        /// Combines EmailSubscriptionFlags bits, e.g. Billing | Outages = 1 | 8 = 9.
        /// </summary>
        public EmailSubscriptionFlags EmailSubscriptions { get; private set; }

        public string PhoneNumber { get; private set; }

        public int? CompanyId { get; private set; }

        public Company? Company { get; private set; }

        public int? DeploymentId { get; private set; }

        public Deployment? Deployment { get; set; }

    }


    public class Company
    {

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string Website { get; private set; }

        public string Email { get; private set; }

        public bool OnHold { get; set; }

        public bool IsInvoiceable { get; set; }

        public int PreviousAccount { get; set; }

        public string PayerReference { get; set; }

        public string AccountingReference { get; set; }

        public bool AllowFeedback { get; set; }

        public DateTime CreatedOn { get; set; } = DateTime.UtcNow;

        public DateTime? DeletedOn { get; set; }

        public CompanyType Type { get; set; }

        public int? CustomerId { get; set; }

    }

    public class Address
    {

        public int Id { get; private set; }

        /// <summary>
        /// New addresses start as primary.
        /// </summary>
        public bool Primary { get; set; } = true;

        public string Unit { get; set; }

        public string Street { get; private set; }

        public string City { get; private set; }

        public string PostalCode { get; private set; }

        public int StateId { get; private set; }

        public State State { get; private set; }

        public int CountryId { get; private set; }

        public Country Country { get; private set; }
    }

    public class Country
    {

        public int Id { get; private set; }

        public string Name { get; set; }

        public string State { get; set; }

        public bool UseUSD { get; set; }

        public bool Visible { get; set; }

        public string ShortForm { get; set; }

        public string Currency { get; set; }

    }

    public class State
    {

        public int Id { get; private set; }

        public string Name { get; set; }

        public string ShortForm { get; set; }

        public decimal TaxRate { get; set; }

        public bool Visible { get; set; }

        [ForeignKey("Country")]
        public int CountryId { get; set; }
        public virtual Country Country { get; set; }

        public int? CourierId { get; set; }

        public virtual Courier? Courier { get; set; }

    }

    public class Courier
    {

        public int Id { get; private set; }

        public string Name { get; set; }

    }
    public class OdysseyClient
    {
        public int Id { get; set; }
        public string? ClientId { get; set; }
        public string? ConnectionId { get; set; }
    }

    /// <summary>
    /// Values are distinct bits like a flag set, but there is no [Flags]; ToString of Essentials |
    /// MultiCardFormat (0x1 | 0x10 = 17) prints 17 rather than both names.
    /// </summary>
    public enum FeatureSelection
    {
        NoFeatures = 0x0,
        Essentials = 0x1,
        Small = 0x2,
        Mid = 0x4,
        Enterprise = 0x8,
        MultiCardFormat = 0x10,
        Additional5Partitions = 0x20,
        Additional10Partitions = 0x40,
        Additional20Partitions = 0x80,
        Large = 0x100
    }

    public enum DeploymentUpdated
    {
        /// <summary>
        /// Numbered implicitly from 0 (NoUpdate) to 4 (LinkUpdated).
        /// </summary>
        NoUpdate,
        NeedsToBeUpdated,
        Updating,
        UpdateFinished,
        LinkUpdated
    }

    public enum DeploymentType
    {
        Licensed,
        Hosted,
        Perpetual
    }

    public enum Device
    {
        Doors,
        Elevators,
        IO8Expanders
    }
    public enum CompanyType
    {
        Dealer,
        User,
        Distributor
    }

    /// <summary>
    /// Each category is one bit, so a contact can hold any mix; None is 0, and HasFlag(None) is
    /// true for every value.
    /// </summary>
    [Flags]
    public enum EmailSubscriptionFlags
    {
        None = 0,
        Billing = 1 << 0,
        Pricing = 1 << 1,
        Newsletter = 1 << 2,
        Outages = 1 << 3,
        SoftwareUpdates = 1 << 4,
        Licensing = 1 << 5,
        SystemHealth = 1 << 6
    }

}
