/*
 * Marker attributes that tag notification-type constants with their allowed actors, allowed state
 * values, a category and live-camera support, which StateEnumerator reads back by reflection. Only
 * StateCategoryAttribute is limited to fields; the others have no usage restriction.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Notifications
{
    public class AvailableActorsAttribute : System.Attribute
    {
        /// <summary>
        /// Copies the params array into a list, so calling with no arguments gives an empty list.
        /// </summary>
        public AvailableActorsAttribute(params string[] actors)
        {
            Actors = actors.ToList();
        }

        public List<string> Actors { get; set; }
    }

    public class AvailableStateValuesAttribute : System.Attribute
    {
        public AvailableStateValuesAttribute(params string[] values)
        {
            AvailableValues = values.ToList();
        }

        public List<string> AvailableValues { get; set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class StateCategoryAttribute : System.Attribute
    {
        public string Category { get; set; }

        public StateCategoryAttribute(string category)
        {
            Category = category;
        }
    }

    public class SupportsLiveCameraAttribute : System.Attribute
    {
        public SupportsLiveCameraAttribute()
        {
        }
    }
}
