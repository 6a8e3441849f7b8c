namespace ProtectorNet.WebAPI.Controllers.DashboardService
{
    /// <summary>
    /// The built-in dashboard layouts that /api/Dashboards/Default/{id} hands out.
    /// </summary>
    public enum DefaultDashboards
    {
        StandardDashboard,
        HomeDashboard
    }
}
