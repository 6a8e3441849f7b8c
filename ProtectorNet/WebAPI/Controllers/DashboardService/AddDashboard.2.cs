/*
 * Defines the request body for creating a dashboard: a required name, an optional description, a
 * global flag that defaults to false and an optional list of widgets, each text field checked by
 * validation attributes.
 */
using System.ComponentModel.DataAnnotations;
using CommonValidators;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.WebAPI.Controllers.DashboardService
{
    public class AddDashboard
    {
        /// <summary>
        /// Name rejects the same characters as Description plus the comma, so commas are allowed in
        /// a description but not in a name.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public string? Name { get; set; }
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string? Description { get; set; }
        public bool IsGlobal { get; set; } = false;
        public List<DashboardWidget>? Widgets { get; set; }
    }
}
