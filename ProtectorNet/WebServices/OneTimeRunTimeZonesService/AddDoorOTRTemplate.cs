/*
 * Adds door selections to the shared template fields; UpdateDoorOTRTemplate builds on this class.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class AddDoorOTRTemplate : AddOTRTemplate
    {
        public List<DoorSelections> Doors { get; set; } = new List<DoorSelections>();
    }
}
