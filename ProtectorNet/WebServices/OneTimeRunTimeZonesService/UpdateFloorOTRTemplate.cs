/*
 * Keeps every add-floor template field and adds the Id to update.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class UpdateFloorOTRTemplate : AddFloorOTRTemplate
    {
        public int Id { get; set; }
    }
}
