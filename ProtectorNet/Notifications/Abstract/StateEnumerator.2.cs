/*
 * Reads the public constants of StateIds and NotificationMetadata by reflection and turns them
 * into lists. Each StateIds constant becomes one NotificationCategoryDetails. Its string value is
 * the Id, and the attributes on the field supply actors, state values, live camera support,
 * category and vendor feature. A missing attribute gives an empty list, an empty string or false.
 * Name is never set here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Notifications.Abstract
{
    public static class StateEnumerator
    {
        public static List<NotificationCategoryDetails> GetNotificationTypes()
        {
            var result = typeof(StateIds)
                .GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(e => e is {IsLiteral: true, IsInitOnly: false})
                .Select(e =>
                {
                    return new NotificationCategoryDetails()
                    {
                        Id = e.GetRawConstantValue() as string,
                        Actors = e.GetCustomAttribute<AvailableActorsAttribute>()?.Actors ?? new List<string>(),
                        States = e.GetCustomAttribute<AvailableStateValuesAttribute>()?.AvailableValues ?? new List<string>(),
                        LiveCamera = e.GetCustomAttribute<SupportsLiveCameraAttribute>() is not null,
                        Category = e.GetCustomAttribute<StateCategoryAttribute>()?.Category ?? string.Empty,
                        Feature = e.GetCustomAttribute<VendorFeatureAttribute>()?.Feature.ToString() ?? string.Empty
                    };
                });

            return result.ToList();
        }

        public static List<string> GetMetadataTypes()
        {
            // Returns the metadata string values, for example ALRT, ACK and STYLE-.
            var result = typeof(NotificationMetadata)
                .GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(e => e is {IsLiteral: true, IsInitOnly: false})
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

        /// <summary>
        /// True if supports live camera
        /// </summary>
        public bool LiveCamera { get; set; }

        public string Category { get; set; }

        public string Feature { get; set; }
    }
}
