/*
 * Carries the fields a client sends to create a dashboard, and its validation attributes reject a
 * fixed set of special characters in the name and description.
 */
using System.ComponentModel.DataAnnotations;
using CommonValidators;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.WebAPI.Controllers.DashboardService;

public class AddDashboard
{
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
    public string Name { get; set; }

    /// <summary>
    /// Rejects the same characters as Name except the comma, and has no Required attribute.
    /// </summary>
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
    public string Description { get; set; }

    public bool IsGlobal { get; set; }

    public bool SetAsDefault { get; set; }

    public List<DashboardWidget> Widgets { get; set; }

    /// <summary>
    /// Starts as true, so it stays true unless the request sets it.
    /// </summary>
    public bool ShowPanelsOnlineWidget { get; set; } = true;
}
