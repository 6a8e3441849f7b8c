/*
 * Builds an expression parser whose variables are limited to what the requested notification types
 * allow. For each type, reflection finds the public static StateIds constant with that exact
 * string value. The state values from its AvailableStateValuesAttribute are merged into one shared
 * list, and each actor named in its AvailableActorsAttribute becomes a variable through
 * GetActorVariable. The STATE validator captures that list by reference, so values added later in
 * the loop are still accepted.
 */
using System.Reflection;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using NCE = ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;

namespace ProtectorNet.Notifications;

public static class ExpressionHelper
{
    /// <summary>
    /// An unknown type stops the whole build with ArgumentException. If the list holds only "*",
    /// the parser gets just STATE, and with an empty value list no STATE value passes its check.
    /// </summary>
    public static NCE.Expressions.ExpressionParser GetParser(MainDatabaseContext db, List<string> notificationTypes)
    {
        List<string> availableValues = new List<string>();

        List<VariableMapping> allVariables = new List<VariableMapping>()
        {
            new VariableMapping("STATE", "NotificationValue", e => availableValues.Contains(e), typeof(string))
        };

        foreach (string notification in notificationTypes)
        {
            // A wildcard adds neither values nor actors.
            if (notification is "*")
                continue;

            // The match is exact and case-sensitive. A non-string constant becomes null through
            // the cast, so it never matches.
            var relevantField = typeof(StateIds)
                .GetFields(BindingFlags.Static | BindingFlags.Public)
                .FirstOrDefault(e => (e.GetRawConstantValue() as string) == notification);

            if (relevantField is null)
                throw new ArgumentException($"Unable to find StateId with value {notification}");

            var availableValuesForState = relevantField.GetCustomAttribute<AvailableStateValuesAttribute>();

            if (availableValuesForState is not null)
            {
                // Values shared by several types are added once. For example, two types that both
                // list the same value leave a single entry.
                foreach (string possibleValue in availableValuesForState.AvailableValues)
                    if (!availableValues.Contains(possibleValue))
                        availableValues.Add(possibleValue);
            }

            var availableActors = relevantField.GetCustomAttribute<AvailableActorsAttribute>();

            if (availableActors is not null)
            {
                foreach (string actor in availableActors.Actors)
                    if (allVariables.FirstOrDefault(e => e.IntermediateKey.ToLower() == actor.ToLower()) is null)
                        allVariables.Add(GetActorVariable(db, actor));
            }
        }

        // The variable list is passed to the parser after all types are processed, with STATE
        // always first.
        return new NCE.Expressions.ExpressionParser(allVariables);
    }

    /// <summary>
    /// Each validator receives the raw text and compares it with every row's id converted to a
    /// string. So "5" matches id 5 but "05" or " 5" do not. The captured context is queried each
    /// time a validator runs, so the context must stay usable for as long as the parser checks
    /// expressions.
    /// </summary>
    public static VariableMapping GetActorVariable(MainDatabaseContext db, string actor)
    {
        switch (actor)
        {
            case "PANEL":
                return new VariableMapping("PANEL", "PanelNotification.PanelId", e => db.Panels.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "DOOR":
                return new VariableMapping("DOOR", "DoorNotification.DoorId", e => db.AllDoors.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "AREA":
                return new VariableMapping("AREA", "AreaNotification.AreaId", e => db.Areas.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "ELEVATOR":
                return new VariableMapping("ELEVATOR", "ElevatorNotification.ElevatorId", e => db.Elevators.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "FLOOR":
                return new VariableMapping("FLOOR", "FloorNotification.FloorId", e => db.Floors.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "CAMERA":
                // The camera, camera integrator, camera profile, recording storage, input and
                // output sets are queried without FilterSoftDeleted. Unlike the other actors, rows
                // removed through soft deletion are not screened out here.
                return new VariableMapping("CAMERA", "CameraNotification.CameraId", e => db.AllCameras.Any(f => f.Id.ToString() == e), typeof(int));
            case "CAMERA_INTEGRATOR":
                return new VariableMapping("CAMERA_INTEGRATOR", "CameraIntegratorNotification.CameraIntegratorId", e => db.CameraIntegrators.Any(f => f.Id.ToString() == e), typeof(int));
            case "CAMERA_PROFILE":
                return new VariableMapping("CAMERA_PROFILE", "CameraProfileNotification.CameraProfileId", e => db.CameraProfiles.Any(f => f.Id.ToString() == e), typeof(int));
            case "RECORDING_STORAGE":
                return new VariableMapping("RECORDING_STORAGE", "RecordingStorageNotification.RecordingStorageId", e => db.RecordingStorage.Any(f => f.Id.ToString() == e), typeof(int));
            case "INPUT":
                return new VariableMapping("INPUT", "InputNotification.InputId", e => db.InputConfigurationItems.Any(f => f.Id.ToString() == e), typeof(int));
            case "OUTPUT":
                return new VariableMapping("OUTPUT", "OutputNotification.OutputId", e => db.RelayConfigurationItems.Any(f => f.Id.ToString() == e), typeof(int));
            case "ACTIONPLAN":
                return new VariableMapping("ACTIONPLAN", "ActionPlanNotification.ActionPlanId", e => db.ActionPlans.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "READER":
                return new VariableMapping("READER", "ReaderNotification.ReaderId", e => db.Readers.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "USER":
                return new VariableMapping("USER", "UserNotification.UserId", e => db.Users.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "CARD":
                return new VariableMapping("CARD", "CardNotification.CardId", e => db.Cards.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "ALARM_PANEL":
                // ALARM_PANEL, ALARM_PARTITION and ALARM_ZONE all read from the AlarmNotification
                // path, each through its own id field. ALARM_PANEL is checked against AlarmPanels,
                // not Panels.
                return new VariableMapping("ALARM_PANEL", "AlarmNotification.PanelId", e => db.AlarmPanels.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "ALARM_PARTITION":
                return new VariableMapping("ALARM_PARTITION", "AlarmNotification.PartitionId", e => db.AlarmPartitions.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "ALARM_ZONE":
                return new VariableMapping("ALARM_ZONE", "AlarmNotification.ZoneId", e => db.AlarmZones.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "ALARM_SERVER":
                return new VariableMapping("ALARM_SERVER", "AlarmServerNotification.AlarmServerId", e => db.AlarmServers.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "INTERCOM":
                return new VariableMapping("INTERCOM", "IntercomNotification.IntercomId", e => db.Intercoms.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "APARTMENT":
                return new VariableMapping("APARTMENT", "ApartmentNotification.ApartmentId", e => db.Apartments.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            case "ADMINISTRATOR":
                return new VariableMapping("ADMINISTRATOR", "AdministratorNotification.AdministratorId", e => db.Administrators.FilterSoftDeleted().Any(f => f.Id.ToString() == e), typeof(int));
            default:
                // An actor named in an attribute but missing from this switch makes GetParser fail
                // for every request that includes that type.
                throw new NotImplementedException($"Actor Variable {actor} mapping not implemented");
        }
    }
}
