using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.TaskManager;

namespace Backend.Tests.Linking;

// A timer trigger is handed to the task manager (026) by the timer scheduler as ScheduleTimerTriggers
// and the trigger controller hand it on: its job runs at the hour and minute the trigger names, in
// the trigger's time zone.
public class TimerTriggerTests
{
    [Fact]
    public async Task A_timer_trigger_is_scheduled_for_the_minute_it_names()
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:MainDatabaseContext"] = "Host=127.0.0.1;Database=backend_linking_unused"
        }).Build();
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton<IConfiguration>(config);
        services.Configure<SSPMultiTenantSettings>(config);
        services.AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>();
        services.AddLocalTimeProvider();
        services.AddLocalTaskManager();
        services.AddSingleton<ITimerScheduler, TimerScheduler>();
        using var provider = services.BuildServiceProvider();
        var taskManager = provider.GetRequiredService<ITaskManager>();
        await taskManager.Start();

        var at = DateTime.UtcNow.AddMinutes(3);
        var trigger = new ActionPlanTrigger
        {
            Id = 9, TriggerType = ACETriggerType.Timer, StartTime = at.ToString("HH:mm"), TimeZone = "UTC",
            Days = DayOfWeekMultiSelection.Monday | DayOfWeekMultiSelection.Tuesday | DayOfWeekMultiSelection.Wednesday |
                DayOfWeekMultiSelection.Thursday | DayOfWeekMultiSelection.Friday | DayOfWeekMultiSelection.Saturday | DayOfWeekMultiSelection.Sunday,
            ActionPlanId = 5, CustomerId = 1, PartitionId = 2
        };
        provider.GetRequiredService<ITimerScheduler>().Schedule(Guid.Empty, trigger);

        var job = Assert.Single(taskManager.GetTasks($"{Guid.Empty}::9")).Value;
        Assert.Equal(TaskType.Linking, job.TaskType);
        Assert.Equal(new DateTime(at.Year, at.Month, at.Day, at.Hour, at.Minute, 0), job.WillExecuteOn, TimeSpan.FromSeconds(2));
        await taskManager.Stop();
    }
}
