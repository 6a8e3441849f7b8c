/*
 * Builds two lists by reflection for display and filtering. One has an entry per constant string
 * field of StateIds, filled from the marker attributes on that field. The other has the raw values
 * of every NotificationMetadata constant. Each call reflects again and returns new lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Notifications.Abstract
{
    public static class StateEnumerator
    {
        public static List<NotificationCategoryDetails> GetNotificationTypes()
        {
            // IsLiteral together with not IsInitOnly keeps const fields only, so static readonly
            // fields are skipped.
            var result = typeof(StateIds)
                .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Where(e => e.IsLiteral && !e.IsInitOnly)
                .Select(
                e =>
                {
                    NotificationCategoryDetails n = new NotificationCategoryDetails();
                    // A const of a non-string type gives a null Id here instead of failing.
                    n.Id = e.GetRawConstantValue() as string;
                    // A missing attribute gives an empty list or empty string instead of null.
                    n.Actors = e.GetCustomAttribute<AvailableActorsAttribute>()?.Actors ?? new List<string>();
                    n.States = e.GetCustomAttribute<AvailableStateValuesAttribute>()?.AvailableValues ?? new List<string>();
                    n.LiveCamera = e.GetCustomAttribute<SupportsLiveCameraAttribute>() != null;
                    n.Category = e.GetCustomAttribute<StateCategoryAttribute>()?.Category ?? string.Empty;
                    // Feature is the attribute's Feature value passed through ToString, or empty
                    // when the field has no such attribute.
                    n.Feature = e.GetCustomAttribute<CommonActors.VendorFeatureAttribute>()?.Feature.ToString() ?? string.Empty;
                    return n;
                });

            return result.ToList();
        }

        public static List<string> GetMetadataTypes()
        {
            var result = typeof(NotificationMetadata)
                .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Where(e => e.IsLiteral && !e.IsInitOnly)
                .Select(e => e.GetRawConstantValue() as string);

            return result.ToList();
        }
    }

    public class NotificationCategoryDetails
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> Actors { get; set; }
        public List<string> States { get; set; }
        public bool LiveCamera { get; set; }
        public string Category { get; set; }

        public string Feature { get; set; }
    }
}
