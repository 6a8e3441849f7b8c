/*
 * Stores a country with its display name, short form and currency settings; Address and State
 * refer to it.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Country
    {
        /// <summary>
        /// Id can be assigned only inside the class.
        /// </summary>
        public int Id { get; private set; }
        public string Name { get; set; }
        public string State { get; set; }
        public bool UseUSD { get; set; }
        public bool Visible { get; set; }
        public string ShortForm { get; set; }
        public string Currency { get; set; }
    }
}
