/*
 * Widget kinds numbered from NavGroup at 1 up to Visit at 15, so the default value 0 names no
 * widget.
 */
namespace ProtectorNet.Db
{
    public enum DashboardWidgetType
    {
        NavGroup = 1,
        Chart,
        LiveCamera,
        Map,
        Alerts,
        ActionPlan,
        DoorStatus,
        Statistic,
        SystemHealth,
        Report,
        Muster,
        WebPage,
        LocalDashboard,
        Categories,
        Visit
    }
}
