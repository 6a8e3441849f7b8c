/*
 * Declares two reporting enums. ReportOutputTo lists where a report's output goes (screen, PDF or
 * CSV), and ReportDeviceType names the categories a report can cover, such as doors, floors, users
 * and alerts.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.ControllerHelpers;
using ProtectorNet.Controllers.ControllerHelpers.Common;
using ProtectorNet.Controllers.ControllerHelpers.DataExport;
using ProtectorNet.Controllers.ControllerHelpers.PDFGenerator;
using ProtectorNet.Db;
using ProtectorNet.DynamicUI.Actions.DataExport;
using ProtectorNet.Email;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;

namespace ProtectorNet
{
    /// <summary>
    /// No explicit values are given, so members number from zero in order (Screen 0, PDF 1, CSV 2).
    /// Reordering changes these numbers.
    /// </summary>
    public enum ReportOutputTo
    {
        Screen,
        PDF,
        CSV
    }
}

namespace ProtectorNet.WebServices
{
    public enum ReportDeviceType
    {
        Doors,
        Floors,
        Inputs,
        Outputs,
        ActionPlans,
        Users,
        Elevators,
        Alerts,
        RENBELIXAlarm
    }

}
