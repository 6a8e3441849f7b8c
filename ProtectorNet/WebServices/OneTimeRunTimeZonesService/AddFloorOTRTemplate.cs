/*
 * Adds floor selections to the shared template fields; UpdateFloorOTRTemplate builds on this
 * class.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class AddFloorOTRTemplate : AddOTRTemplate
    {
        public List<FloorSelections> Floors { get; set; } = new List<FloorSelections>();
    }
}
