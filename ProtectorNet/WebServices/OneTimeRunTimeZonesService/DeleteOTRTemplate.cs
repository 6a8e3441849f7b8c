/*
 * Names the template to delete by Id, which stays zero if omitted.
 */
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class DeleteOTRTemplate
    {
        public int Id { get; set; }
    }
}
