/*
 * Attribute holding allowed state value strings, which StateEnumerator copies into the States
 * list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Notifications
{
    public class AvailableStateValuesAttribute : Attribute
    {
        public AvailableStateValuesAttribute(params string[] values)
        {
            AvailableValues = values.ToList();
        }

        public List<string> AvailableValues { get; set; }
    }
}
