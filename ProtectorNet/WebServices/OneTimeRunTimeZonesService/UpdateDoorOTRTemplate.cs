/*
 * Keeps every add-door template field and adds the Id to update.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class UpdateDoorOTRTemplate : AddDoorOTRTemplate
    {
        public int Id { get; set; }
    }
}
