using System;
using Microsoft.Extensions.Logging.Abstractions;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using Xunit;

namespace Backend.Tests.DoorControllers;

// A connected panel's status is a tree in the status tracker: the panel keyed by its MAC address,
// its doors, inputs and outputs below it. A reading is rated by the status attributes on its property.
// The status metadata cache loads once per process; trackers made in parallel would load it twice.
[Collection("Status metadata")]
public class PanelStatusTests
{
    [Fact]
    public void Panel_readings_are_kept_and_a_faulty_door_input_makes_the_door_critical()
    {
        var tracker = new LocalStatusTracker(NullLogger<LocalStatusTracker>.Instance);
        var tenant = Guid.NewGuid();
        var panel = (PanelStatusEntity)tracker.GetOrAdd(tenant, StatusEntityCategory.Panel, 7,
            _ => new PanelStatusEntity(tenant, 7, "0011223344AA", PanelStatusEntity.MapPanelModel(PanelModelNames.ODMBase), 1, 2, new LocalTimeProvider(), null));

        panel.Connection = ConnectionStatus.Online;
        Assert.Equal(ConnectionStatus.Online, panel.Connection);
        Assert.Equal(nameof(PanelEntityType.ODM), panel.EntityType);

        var door = (DoorStatusEntity)panel.GetOrAddChild(tracker, StatusEntityCategory.Door, 0, DoorEntityType.Managed.ToString());
        Assert.Same(door, panel.GetOrAddChild(tracker, StatusEntityCategory.Door, 0, DoorEntityType.Managed.ToString()));
        Assert.Equal("0011223344AA::Door::0", door.StatusId);

        door.REX = InputStatus.On;
        Assert.Equal(HealthStatus.Healthy, door.GetHealthSummary());
        door.REX = InputStatus.Short;
        Assert.Equal(HealthStatus.Critical, door.GetHealthSummary());
    }
}
