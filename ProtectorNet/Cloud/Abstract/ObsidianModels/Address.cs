/*
 * Stores a postal address and points to its State and Country through both an id and a navigation
 * property.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Address
    {
        public int Id { get; private set; }
        public string Unit { get; set; }
        public string Street { get; private set; }
        public string City { get; private set; }
        public string PostalCode { get; private set; }
        public int StateId { get; private set; }
        public State State { get; private set; }
        public int CountryId { get; private set; }
        public Country Country { get; private set; }
        /// <summary>
        /// Defaults to true, so each new address starts as primary. Only Unit and Primary can be
        /// changed from outside the class.
        /// </summary>
        public bool Primary { get; set; } = true;
    }
}
