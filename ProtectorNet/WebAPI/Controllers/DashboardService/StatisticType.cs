/*
 * Declares two dashboard enums. StatisticType lists the statistics that can be requested, from
 * totals such as users and panels to daily access-event counts, and SummaryTimescale lists
 * grouping periods from hourly to yearly.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.DashboardService
{
    public enum StatisticType
    {
        UserCount,
        PartitionCount,
        PanelCount,
        DoorCount,
        ElevatorCount,
        ActionPlanCount,
        CameraCount,
        OnlinePanels,
        DailyAccessGranted,
        DailyUserCount,
        DailyAccessDenied,
        DailyForcedOpen,
        DailyHeldOpen,
    }

    public enum SummaryTimescale
    {
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
