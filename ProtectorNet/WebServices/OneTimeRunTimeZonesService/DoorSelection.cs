/*
 * Pairs a door id with a mode number. Both are plain integers that stay zero when a request omits
 * them.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using LinqKit;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class DoorSelection
    {
        public int Id { get; set; }
        public int Mode { get; set; }
        public DoorSelection() { }
    }
}
