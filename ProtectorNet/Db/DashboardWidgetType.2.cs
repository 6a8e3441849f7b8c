namespace ProtectorNet.Db
{
    /// <summary>
    /// Supported widget types. These correspond to the NCEWidgetType the client module
    /// will use. It's defined here server-side so that we can check the member and
    /// deconstruct before processing (e.g. inserting to database).
    /// </summary>
    public enum DashboardWidgetType
    {
        /// <summary>
        /// The numbers must match the client's NCEWidgetType values. They start at 1, so 0 is not a
        /// valid widget type.
        /// </summary>
        NavGroup = 1,
        Chart = 2,
        LiveCamera = 3,
        Map = 4,
        Alerts = 5,
        ActionPlan = 6,
        DoorStatus = 7,
        Statistic = 8,
        SystemHealth = 9,
        Report = 10,
        Muster = 11,
        WebPage = 12
    }
}
