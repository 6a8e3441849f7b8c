/*
 * Stores a company with contact details, billing and accounting references, a soft-delete
 * timestamp and a CompanyType.
 */
using System;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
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
        /// <summary>
        /// Takes the UTC time at which the object is constructed, unless it is assigned later.
        /// </summary>
        public DateTime CreatedOn { get; set; } = DateTime.UtcNow;
        public DateTime? DeletedOn { get; set; }
        public CompanyType Type { get; set; }
        public int? CustomerId { get; set; }
    }

    /// <summary>
    /// No values are given explicitly, so Dealer is 0, User is 1 and Distributor is 2. An unset
    /// CompanyType therefore reads as Dealer.
    /// </summary>
    public enum CompanyType
    {
        Dealer,
        User, 
        Distributor
    }
}
