/*
 * Stores a state or province with its tax rate and visibility, linked to a Country and optionally
 * to a Courier.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class State
    {
        public int Id { get; private set; }
        public string Name { get; set; }
        public string ShortForm { get; set; }
        public decimal TaxRate { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// ForeignKey pairs CountryId with the Country navigation property. CountryId is a plain
        /// int, so a country is required, while the nullable CourierId makes the courier optional.
        /// </summary>
        [ForeignKey("Country")]
        public int CountryId { get; set; }
        public virtual Country Country { get; set; }
        public int? CourierId { get; set; }
        public virtual Courier Courier { get; set; }
    }
}
