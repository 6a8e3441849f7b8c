/*
 * Builds the widget layout for a new dashboard and stores it for a tenant whose database has none.
 * GetDefault makes a fresh layout on each call, and GetStandardDashboard renames it for a culture.
 * RecreateIfNeededAsync saves the unrenamed layout and points the single customer at it.
 * EnsureDefaultDashboardExistsAsync resolves a tenant's database in its own service scope and
 * hands it to RecreateIfNeededAsync, which does nothing once any layout exists.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebAPI;

public static class DefaultDashboard
{
    /// <summary>
    /// Returns a new object graph on each call, so callers may rename or save it without touching
    /// other copies; CreatedOn is the UTC time of the call.
    /// </summary>
    public static DashboardLayout GetDefault()
    {
        // The layout is global and named Home, and each widget's settings are a JSON text in
        // Config that this code stores without parsing.
        var dashboard = new DashboardLayout
        {
            Name = "Home",
            IsGlobal = true,
            CreatedOn = DateTime.UtcNow,
            Widgets = new List<DashboardWidget>
            {
                new()
                {
                    // Positions are grid cells. The six 2x1 count cards fill row 0 from X 0 to 11,
                    // and the wider widgets below start at X 0, 4 and 8 on row 1. The last column
                    // stacks two height-2 widgets at Y 1 and Y 3, so every column ends at row 5.
                    X = 0,
                    Y = 0,
                    Width = 2,
                    Height = 1,
                    Type = DashboardWidgetType.ConfigurationCard,
                    Config = "{\"Type\":\"PartitionCount\"}"
                },
                new()
                {
                    X = 2,
                    Y = 0,
                    Width = 2,
                    Height = 1,
                    Type = DashboardWidgetType.ConfigurationCard,
                    Config = "{\"Type\":\"PanelCount\"}"
                },
                new()
                {
                    X = 4,
                    Y = 0,
                    Width = 2,
                    Height = 1,
                    Type = DashboardWidgetType.ConfigurationCard,
                    Config = "{\"Type\":\"DoorCount\"}"
                },
                new()
                {
                    X = 6,
                    Y = 0,
                    Width = 2,
                    Height = 1,
                    Type = DashboardWidgetType.ConfigurationCard,
                    Config = "{\"Type\":\"UserCount\"}"
                },
                new()
                {
                    X = 8,
                    Y = 0,
                    Width = 2,
                    Height = 1,
                    Type = DashboardWidgetType.ConfigurationCard,
                    Config = "{\"Type\":\"ElevatorCount\"}"
                },
                new()
                {
                    X = 10,
                    Y = 0,
                    Width = 2,
                    Height = 1,
                    Type = DashboardWidgetType.ConfigurationCard,
                    Config = "{\"Type\":\"ActionPlanCount\"}"
                },

                new()
                {
                    X = 0,
                    Y = 1,
                    Width = 4,
                    Height = 4,
                    Type = DashboardWidgetType.SystemHealth,
                    Name = "System Health",
                    Config = "{\"ShowMemory\":true,\"ShowDisk\":true,\"ShowAddress\":true,\"ShowIssues\":true,\"ShowDeviceChart\":true,\"ShowDeviceList\":true,\"PageSize\":\"10\",\"ShowPagination\":true}"
                },
                new()
                {
                    X = 4,
                    Y = 1,
                    Width = 4,
                    Height = 4,
                    Type = DashboardWidgetType.AccessHistory,
                    Name = "Recent Alarms",
                    Config = "{\"ReportType\":\"DoorActivity\",\"TimeFrame\":\"Last7Days\",\"TimeZone\":\"Eastern Standard Time\",\"PageSize\":\"10\",\"ShowPagination\":false,\"Devices\":[],\"Filter\":\"READER_ACCESS_DENIED,READER_APB_STATUS,DOOR_CONTACT_STATE|FORCED_OPEN|HELD_OPEN,DOOR_OVERRIDE_STATE,DOOR_SECURITY_LEVEL,READER_STATUS|TAMPER_TAMPERED|SECURE_FAIL\"}"
                },
                new()
                {
                    X = 8,
                    Y = 1,
                    Width = 4,
                    Height = 2,
                    Type = DashboardWidgetType.LineChart,
                    Name = "Daily Access History",
                    Config = "{\"ChartType\":\"Line\",\"Timescale\":1,\"TimeZone\":\"Eastern Standard Time\",\"Datasets\":[{\"Name\":\"Access Granted\",\"Color\":\"#5ace5a\",\"NotificationTypes\":\"READER_ACCESS_GRANTED\",\"Devices\":{},\"Partitions\":[]},{\"Name\":\"Access Denied\",\"Color\":\"#dd3a3a\",\"NotificationTypes\":\"READER_ACCESS_DENIED\",\"Devices\":{},\"Partitions\":[]}]}"
                },
                new()
                {
                    X = 8,
                    Y = 3,
                    Width = 4,
                    Height = 2,
                    Type = DashboardWidgetType.UserActivity,
                    Name = "User Activity",
                    Config = "{\"TimeFrame\":\"Today\",\"TimeZone\":\"Eastern Standard Time\",\"PageSize\":20,\"ShowPagination\":true,\"AreaIds\":[]}"
                }
            }
        };

        return dashboard;
    }

    /// <summary>
    /// The standard layout of a new customer: the default widgets under the default dashboard
    /// name of the given culture.
    /// </summary>
    public static DashboardLayout GetStandardDashboard(string culture)
    {
        var dashboard = GetDefault();
        // The name comes from the DefaultNames resources for the given culture, and
        // CultureInfo.GetCultureInfo throws for a culture name it does not recognise.
        dashboard.Name = DefaultNames.ResourceManager.GetString(nameof(DefaultNames.Dashboard_Name), CultureInfo.GetCultureInfo(culture));
        return dashboard;
    }

    public static async Task RecreateIfNeededAsync(MainDatabaseContext db)
    {
        // Any existing layout, global or not, stops the method, so later calls change nothing.
        if (await db.DashboardLayouts.AnyAsync())
            return;
        // SingleOrDefaultAsync throws when there is more than one customer; with none, no layout
        // is created.
        var customer = await db.Customers.SingleOrDefaultAsync();
        if (customer == null)
            return;
        // The stored layout keeps the Home name from GetDefault, not a culture-specific one.
        var dashboard = GetDefault();
        db.DashboardLayouts.Add(dashboard);
        // The layout is saved first so that the Id copied below belongs to the stored row; the
        // second save then persists the customer's link to it.
        await db.SaveChangesAsync();
        customer.DefaultDashboardId = dashboard.Id;
        await db.SaveChangesAsync();
    }

    public static async Task EnsureDefaultDashboardExistsAsync(IServiceProvider serviceProvider, Guid tenantId)
    {
        // The scope limits the locator and what it resolves to this call, and it is disposed only
        // after the awaited recreate step completes.
        using var scope = serviceProvider.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        var db = await dbLocator.LocateDatabase(tenantId);
        await RecreateIfNeededAsync(db);
    }
}
