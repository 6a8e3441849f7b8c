/*
 * Empty request model for the panels-online query, with no fields to bind.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class PanelsOnline
    {
    }
}
