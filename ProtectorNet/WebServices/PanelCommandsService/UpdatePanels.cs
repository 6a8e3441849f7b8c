/*
 * Empty request model for updating panels, with no fields to bind.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class UpdatePanels
    {
    }
}
