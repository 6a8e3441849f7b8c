/*
 * Widget kinds numbered from NavGroup at 1 up to UserActivity at 19, so the default value 0 names
 * no widget; the last four are the widgets of the default dashboard.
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
        Visit,
        ConfigurationCard,
        AccessHistory,
        LineChart,
        UserActivity
    }
}
