/*
 * Pairs a floor id with a mode number. FloorOneTimeRunTimeZoneGroup holds a list of these, one
 * entry for each chosen floor.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using LinqKit;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class FloorSelection
    {
        public int Id { get; set; }
        public int Mode { get; set; }
        public FloorSelection() { }
    }
}
